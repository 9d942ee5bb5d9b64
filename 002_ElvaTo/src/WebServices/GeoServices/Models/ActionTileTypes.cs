/*
 * Tile kinds with explicit values: Unknown is -1, and Symbol is 1 even though it is declared after
 * BitImage, which is 2.
 */
namespace ElvaTo.WebServices.GeoServices.Models
{
    public enum ActionTileTypes
    {
        Unknown = -1,
        Image = 0,
        BitImage = 2,
        Symbol = 1,
        Value = 3,
        RegisterImage = 4,
        OptionPicker = 5,
        Text = 6
    }
}
