/*
 * Lists trend properties in a plain enum without explicit values, so members are numbered from 0
 * in declaration order: VariableName is 0, TextAttr01 is 10 and BinAttr is 40. Inserting a member
 * shifts every later value.
 */
namespace ElvaTo.Trend.Const
{
    public enum TrendProperty
    {
        VariableName,
        Description,
        AssocLabel,
        StandardLabel,
        UserName,
        Station,
        AlarmLevel,
        Informations,
        LogInformations,
        TimestampType,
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
        /// The deferred attributes start at 03, giving fourteen against sixteen TextAttr members;
        /// DeferredTextAttr03 is 26.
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
