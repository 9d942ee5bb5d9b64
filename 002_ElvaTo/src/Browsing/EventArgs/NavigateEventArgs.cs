/*
 * Event data for a browsing navigation request: destination, its label, and type.
 */
using ElvaTo.Core.Const;

namespace ElvaTo.Browsing.EventArgs
{
    public class NavigateEventArgs : System.EventArgs
    {
        public string Destination;
        public string DestinationLabel;
        public VariableTypes VariableType;
    }
}
