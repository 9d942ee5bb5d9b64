/*
 * Builds GraphicalData page addresses from a base endpoint plus a symbol, mimic or branch name.
 * GraphicsWebClient takes its URL from here before asking for an authentication header. Names and
 * colours are inserted into the query exactly as given.
 */
using ElvaTo.Core;
using ElvaTo.Models;
using ElvaTo.WebClient;

namespace ElvaTo.WebServices.GraphicalData
{
    public class GraphicalDataRegistry
    {
        
         public string PingGraphicalData(string endPoint)
        {
            return endPoint + "/GraphicalData/v2/Status";
        }
        /// <summary>
        /// With a colour, both background parameters get the same ToUInt value ahead of name, e.g.
        /// ?windowBackgroundColor=N&amp;workspaceBackgroundColor=N&amp;name=S. With no colour, the
        /// query reads ?&amp;name=S. The branch is appended only when it is non-empty, whereas
        /// DisplayMimic always writes branch=.
        /// </summary>
        public string DisplaySymbol(string symbol, string branch, string endPoint, Xamarin.Forms.Color? color)
        {
            return endPoint + 
                   $"/GraphicalData/Symbol?{(!color.HasValue ? "" : $"windowBackgroundColor={(color.Value.ToUInt())}&workspaceBackgroundColor={(color.Value.ToUInt())}")}&name={symbol}" + 
                   (string.IsNullOrEmpty(branch) ? "" : $"&branch={branch}");
        }

        public string DisplayMimic(string symbol, string branch, string endPoint)
        {
            return endPoint + $"/GraphicalData/Mimic?name={symbol}&branch={branch}";
        }
        public string DisplayBranch(string branch, string endPoint)
        {
            return endPoint + $"/GraphicalData/Branches?name={branch}";
        }

        public string ViewerEntryPoint(string endPoint)
        {
            return endPoint + "/GraphicalData/Main/Index";
        }
    }
}
