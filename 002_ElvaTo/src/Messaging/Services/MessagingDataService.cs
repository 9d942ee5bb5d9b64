/*
 * Downloads pending messages in the background: about once a second it refreshes the provider's
 * server list, asks storage for one message awaiting download per server and hands it to the
 * provider. The loop ends on cancellation, or when the app is in the background and no server
 * allows background messaging.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Messaging.Interfaces;
using Messaging.Shared.Interfaces;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Helpers;

namespace ElvaTo.Messaging.Services
{
    [Description(ResourceKey = "LabelMessagingService")]
    public class MessagingDataService : IBackgroundService
    {
        private readonly IMessagingStorage _storage;
        private readonly IMultiServerMessagingProvider _provider;
        private readonly Stopwatch _watch;

        /// <summary>
        /// The parameterless form builds its own provider and resolves storage from Kernel.
        /// </summary>
        public MessagingDataService() : this(new MessagingProvider(), Kernel.Get<IMessagingStorage>())
        {

        }

        public MessagingDataService(IMultiServerMessagingProvider provider, IMessagingStorage storage)
        {
            Messager.LogInfo("[MESSAGING DOWNLOAD]", "MessagingDataService created");

            // Registered here and removed again in Dispose.
            AppContext.AddLink(this);
            _provider = provider;
            _storage = storage;
            _watch = new Stopwatch();
        }

        public async Task Run(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                _watch.Start();
                while (true)
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        // Cancellation during the delay throws TaskCanceledException, which is
                        // caught below and ends the loop.
                        await Task.Delay(1000, token);
                        token.ThrowIfCancellationRequested();

                        await _provider.UpdateServersList();
                        // At most one message per server per pass, so a server with several
                        // pending messages gets them over following passes, one per second.
                        foreach (var server in _provider.Servers)
                        {
                            // ThrowIfCancellationRequested throws OperationCanceledException,
                            // which reaches the general handler and is logged as an error; the
                            // token check at the top of the next pass then breaks out.
                            token.ThrowIfCancellationRequested();

                            var message = await _storage.GetMessageToDownload(server.Id);
                            
                            if (message != null)
                            {
                                Messager.LogTrace("[MESSAGING DOWNLOAD]", $"GetMessageToDownload...{message.Date}");

                                token.ThrowIfCancellationRequested();
                                await _provider.Download(message, message, token);
                            }
                        }
                        
                        if (!App.IsInForeground && !_provider.Servers.Any(x => x.AllowBackgroundMessagingService))
                        {
                            break;
                        }

                        _watch.Restart();
                    }
                    catch (TaskCanceledException ex)
                    {
                        Messager.LogWarn("[MESSAGING DOWNLOAD]", ex.Message + " " + ex.StackTrace);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged and the loop retries after the next
                        // one-second delay.
                        Messager.LogError("[MESSAGING DOWNLOAD]", ex.Message + " " + ex.StackTrace);
                        _watch.Restart();
                    }
                }
            }, token);
        }

        /// <summary>
        /// Disposes the provider only if it implements IDisposable, then drops the link added in
        /// the constructor.
        /// </summary>
        public void Dispose()
        {
            (_provider as IDisposable)?.Dispose();
            AppContext.RemoveLink(this);
            Messager.LogInfo("[MESSAGING DOWNLOAD]", "MessagingDataService disposed");
        }
    }
}
