namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Password entry with an icon that shows or hides the text (ShowHidePasswordEffect).
	/// </summary>
	public class ShowHidePassword : SvEntry
	{
		public ShowHidePassword()
		{
			Effects.Add(new ShowHidePasswordEffect());
		}
	}
}
