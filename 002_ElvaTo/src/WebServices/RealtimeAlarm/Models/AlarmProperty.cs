/*
 * Lists 41 alarm fields with implicit values 0 to 40 in declaration order, so inserting or
 * reordering members shifts the numbers of every member after that point.
 */
namespace ElvaTo.WebServices.RealtimeAlarm.Models
{
    /// <summary>
    /// Describe the alarm property that can be managed
    /// </summary>
    public enum AlarmProperty
	{
		VariableName,
		AssocLabel,
		StandardLabel,
		UserName,
		Station,
		AlarmLevel,
		Informations,
		LogInformations,
		TimestampType,
		Description,
		TextAttr01,
		TextAttr02,
		TextAttr03,
		TextAttr04,
		TextAttr05,
		TextAttr06,
		TextAttr07,
		TextAttr08,
		TextAttr09,
		TextAttr10,
		TextAttr11,
		TextAttr12,
		TextAttr13,
		TextAttr14,
		TextAttr15,
		TextAttr16,
		/// <summary>
		/// Deferred attributes begin at 03, so there are 14 of them against 16 plain ones, for
		/// example TextAttr01 is 10 and DeferredTextAttr03 is 26.
		/// </summary>
		DeferredTextAttr03,
		DeferredTextAttr04,
		DeferredTextAttr05,
		DeferredTextAttr06,
		DeferredTextAttr07,
		DeferredTextAttr08,
		DeferredTextAttr09,
		DeferredTextAttr10,
		DeferredTextAttr11,
		DeferredTextAttr12,
		DeferredTextAttr13,
		DeferredTextAttr14,
		DeferredTextAttr15,
		DeferredTextAttr16,
		BinAttr
	}
}
