/*
 * Bit flags that combine with |. Default sets 1, 2 and 4, giving 7, and leaves 8 clear.
 */
namespace ElvaTo.Properties
{
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
