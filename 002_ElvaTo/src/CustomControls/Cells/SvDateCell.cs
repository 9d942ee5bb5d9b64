namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// SvDateTimeCell for a date only.
	/// </summary>
	public class SvDateCell : SvDateTimeCell
	{
		public SvDateCell()
		{
			HasTime = false;
		}
	}
}
