/*
 * Entry subclass with no added behavior beyond having its own type.
 */
using Xamarin.Forms;

using ElvaTo.Helpers;
namespace ElvaTo.CustomControls
{
	public class SvEntry :Entry
	{
		public SvEntry()
		{

		}
	}
}
