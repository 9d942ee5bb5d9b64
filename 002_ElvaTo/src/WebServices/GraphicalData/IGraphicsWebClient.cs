using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.WebServices.GraphicalData
{
	/// <summary>
	/// Web client for graphics content shown in web views.
	/// </summary>
	public interface IGraphicsWebClient : IPingableService
	{
		Task<bool> IsSupported(CancellationToken token);

		/// <summary>
		/// Gets the web source of the given symbol and branch
		/// </summary>
		Task<WebViewSource> GetSymbolSource(string symbol, string branch, CancellationToken token, Color? color = null);

		/// <summary>
		/// Gets the web source of the given mimic page
		/// </summary>
		Task<WebViewSource> GetMimicSource(string mimic, string branch, CancellationToken token);

		/// <summary>
		/// Gets the web source of the given branch
		/// </summary>
		Task<WebViewSource> GetBranchSource(string branch, CancellationToken token);

		/// <summary>
		/// Gets the braretro content
		/// </summary>
		Task<WebViewSource> GetBrareTro(CancellationToken token);
	}
}
