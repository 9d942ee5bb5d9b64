/*
 * Sends queued messages in the background: a loop ticks every 100 ms and runs a send pass once a
 * second has passed since the previous one or the provider sets SendExpected. Each pass refreshes
 * the server list and sends at most one stored message per server. It stops on cancellation, or
 * when the app is in the background and no server allows background messaging.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Helpers;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Messaging.Interfaces;

namespace ElvaTo.Messaging.Services
{
    [Description(ResourceKey = "LabelMessagingService")]
    public class MessagingDataUploadService : IBackgroundService
    {
        /// <summary>
        /// True while a pass runs; every exit from a pass resets it, including both handlers.
        /// </summary>
        private bool _uploading;
        private readonly Stopwatch _watch;
        private readonly IMessagingStorage _storage;
        private readonly IMultiServerMessagingProvider _provider;

        public MessagingDataUploadService() : this(new MessagingProvider(), Kernel.Get<IMessagingStorage>())
        {

        }

        public MessagingDataUploadService(IMultiServerMessagingProvider provider, IMessagingStorage storage)
        {
            Messager.LogInfo("[MESSAGING UPLOAD]", "MessagingDataUploadService created");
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
                        if (token.IsCancellationRequested) break;

                        await Task.Delay(100, token);
                        if (_uploading) continue;
                        // Example: if SendExpected is set 200 ms after a pass, the next tick runs
                        // a new pass without waiting out the second.
                        if (_watch.ElapsedMilliseconds < 1000 && !_provider.SendExpected) continue;
                        // Reset before the pass starts, so a request raised while sending sets it
                        // again and triggers another pass.
                        _provider.SendExpected = false;
                        token.ThrowIfCancellationRequested();
                        _uploading = true;

                        await _provider.UpdateServersList();
                        foreach (var server in _provider.Servers)
                        {
                            token.ThrowIfCancellationRequested();

                            var message = await _storage.GetMessageToSend(server.Id);
                            
                            if (message != null)
                            {
                                Messager.LogDebug("[MESSAGING UPLOAD]", $"Upload message... {message.UID} from {message.Date}");

                                token.ThrowIfCancellationRequested();
                                await _provider.Send(message, message, token);
                            }
                        }

                        if (!App.IsInForeground && !_provider.Servers.Any(x => x.AllowBackgroundMessagingService))
                        {
                            _uploading = false;
                            break;
                        }

                        // Restarting only after a finished pass makes the one-second spacing count
                        // from the end of the previous pass.
                        _watch.Restart();
                        _uploading = false;
                    }
                    catch (TaskCanceledException ex)
                    {
                        // Cancellation during the delay ends the loop here; the
                        // OperationCanceledException from ThrowIfCancellationRequested instead
                        // reaches the general handler, and the next tick's token check ends the
                        // loop.
                        _uploading = false;
                        Messager.LogWarn("[MESSAGING UPLOAD]", ex);
                        break;
                    }
                    catch (Exception ex)
                    {
                        _uploading = false;
                        Messager.LogError("[MESSAGING UPLOAD]", ex);
                        // Restarting after an error delays the retry by a second unless
                        // SendExpected is set.
                        _watch.Restart();
                    }
                }
            }, token);
        }

        /// <summary>
        /// Disposes the provider if it implements IDisposable and drops the link registered in the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            (_provider as IDisposable)?.Dispose();
            AppContext.RemoveLink(this);
            Messager.LogInfo("[MESSAGING UPLOAD]", "MessagingDataUploadService disposed");
        }
    }
}
