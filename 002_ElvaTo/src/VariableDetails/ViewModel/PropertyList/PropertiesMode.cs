/*
 * Two property-list modes: General is 0 and Detailed is 1.
 */
namespace ElvaTo.VariableDetails.ViewModel.PropertyList
{
    public enum PropertiesMode
    {
        General = 0,
        Detailed
    }
}
