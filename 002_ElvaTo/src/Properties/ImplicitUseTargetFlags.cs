/*
 * Bit flags where Default equals Itself, 1, and WithMembers is 3.
 */
namespace ElvaTo.Properties
{
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
