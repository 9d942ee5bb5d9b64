namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Styles of SvButton.
	/// </summary>
	public enum ButtonType
	{
		Default,
		InlineLink
	}
}
