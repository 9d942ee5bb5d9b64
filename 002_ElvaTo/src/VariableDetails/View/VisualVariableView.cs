/*
 * Shows the graphic of a variable's branch: LoadBranch takes the part of the name before its last
 * dot, asks the graphics web client for that branch's web source and puts it in a web view, while
 * Dispose releases the nested control.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Authenticator;
using ElvaTo.Core.RegistryService;
using ElvaTo.CustomControls;
using ElvaTo.WebServices.GraphicalData;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.View
{
    /// <summary>
	/// View that displays the graphic of the branch a variable belongs to.
	/// </summary>
	public class VisualVariableView : ContentView, IDisposable
    {
        private readonly IGraphicsWebClient _graphicsWebClient;

        public VisualVariableView(IAuthenticator authenticator, IRegistryService registryService)
        {
            Margin = new Thickness ( 0, 1, 0, 0 );
            _graphicsWebClient = new GraphicsWebClient(authenticator, registryService);
        }
        
        public async Task<bool> LoadBranch(string variableName, CancellationToken token)
        {
            try
            {
                var lastIndex = variableName?.LastIndexOf('.') ?? -1;
                // For "a.b.c" lastIndex is 3, giving "a.b"; a null name, a name with no dot, or
                // one whose only dot is first gives an empty branch name.
                var branchName = lastIndex < 1 ? string.Empty : variableName?.Substring(0, lastIndex);
                var branchWebSource = await _graphicsWebClient.GetBranchSource (branchName, token);
                Content = new ContentView();
                Content = new SvWebView { Source = branchWebSource };
                return true;
            }
            catch (Exception)
            {
                // Any failure, including cancellation, returns false.
                return false;
            }
        }

        public void Dispose()
        {
            ((Content as ContentView)?.Content as System.IDisposable)?.Dispose();
        }
    }
}
