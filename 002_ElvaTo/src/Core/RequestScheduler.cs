/*
 * Wraps a loading call for one feature key and account in a RequestResult for the base scheduler;
 * success clears Error and broadcasts "RequestSuccess", failure stores the exception, broadcasts
 * "RequestError", then runs the optional onError.
 */
using Net.Shared.Helpers;
using ElvaTo.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.Core
{
    public class RequestScheduler : BaseRequestScheduler
	{

		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Hides rather than overrides the base method, so callers holding a BaseRequestScheduler
		/// reference skip this wrapper.
		/// </summary>
		new
		public async Task RequestLoading(string featureKey, TaldaTec account, Func<TaldaTec, Task> loadingFn, Func<TaldaTec, Exception, Task> onError = null)
		{
			await base.RequestLoading(new RequestResult(featureKey, account),

				async (data) =>
				{
					// While disabled, neither loadingFn runs nor any message is sent.
					if (!Enabled)
                        return;

					await loadingFn(data.Account);

					data.Error = null;
					MessagingCenter.Send(this, "RequestSuccess", data);
				},
				async (data, error) =>
				{
					data.Error = error;
					MessagingCenter.Send(this, "RequestError", data);

                    if (onError != null)
					    await onError(data.Account, error);
				});

		}

	}
}
