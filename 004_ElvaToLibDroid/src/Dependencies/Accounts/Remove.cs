/*
 * An internal class with only an empty parameterless constructor.
 */
namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
	internal class Remove
	{
		public Remove()
		{
		}
	}
}
