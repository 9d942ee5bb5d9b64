/*
 * Kinds of messaging view, with explicit values 0 to 21, covering buttons, tiles, links, files,
 * inputs, dialing, SMS, combos, trends, pages, loading and alarms.
 */
namespace Messaging.Shared.Helpers
{
    public enum ViewTypes
    {
        None = 0,
        Buttons = 1,
        Tiles = 2,
        Url = 3,
        File = 4,
        TextInput = 5,
        NumericInput = 6,
        AudioInput = 7,
        PhotoInput = 8,
        VideoInput = 9,
        SignatureInput = 10,
        DateInput = 11,
        TimeInput = 12,
        DateTimeInput = 13,
        Dial = 14,
        Sms = 15,
        Combo = 16,
        Trend = 17,
        Page = 18,
        Loading = 19,
        QRInput = 20,
        Alarms = 21,
    }
}
