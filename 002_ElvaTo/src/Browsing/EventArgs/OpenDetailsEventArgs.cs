/*
 * Event data for a request to open the details of one variable.
 */
using ElvaTo.Core.Const;
using ElvaTo.Models;

namespace ElvaTo.Browsing.EventArgs
{
    public class OpenDetailsEventArgs : System.EventArgs
    {
        public TaldaTec Account;
        public VariableTypes VariableType;
        public string Identifier;
    }
}
