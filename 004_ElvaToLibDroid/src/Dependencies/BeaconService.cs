/*
 * Runs periodic Bluetooth LE scans for beacons and reports the beacons found to the environment. A
 * set of active regions, keyed case-insensitively, decides what is scanned, and every change to
 * the regions or to background mode restarts one background scan loop. Each cycle clears the found
 * devices, scans for ScanPeriod using filters taken from the regions, stops, posts the beacons
 * found, then waits BetweenScanPeriod. InitializeService must run first to acquire the adapter,
 * scanner, environment and callback and to clear Disabled; until then nothing scans. Destroy sets
 * _disposed, which stops the loop and any later restart for good.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Runtime;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using Plugin.CurrentActivity;
using ElvaTo.Interfaces.Positioning;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Lib.Droid.Helpers.BLE;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Models;
using ElvaTo.Core;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Thread = System.Threading.Thread;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class BeaconService : Java.Lang.Object, IBeaconService
    {
        public const string TAG = "[BEACONSERVICE]";

        private BluetoothAdapter _adapter;
        private BluetoothLeScanner _scanner;
        private GarlatiaEnvironment _environment;

        /// <summary>
        /// Keyed by MAC address, case-insensitively, so a device seen several times in one window
        /// keeps only its latest result. The scan callback writes it and PostScanResult reads it,
        /// hence the concurrent dictionary.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, BleDevice> _foundDevices = new(StringComparer.InvariantCultureIgnoreCase);
        private BluetoothScanCallback _bluetoothScanCallback;

        /// <summary>
        /// Starts true, so Scanning does nothing until InitializeService succeeds.
        /// </summary>
        public bool Disabled { get; set; } = true;

        private bool background;
        private bool _disposed;

        /// <summary>
        /// Background mode triples both periods; for example, a configured interval of 1000 ms
        /// becomes 3000 ms in the background.
        /// </summary>
        private TimeSpan ScanPeriod => TimeSpan.FromMilliseconds(background ? ElvaTo.Core.AppConfiguration.Config.BeaconScanInterval * 3 : ElvaTo.Core.AppConfiguration.Config.BeaconScanInterval);
        private TimeSpan BetweenScanPeriod => TimeSpan.FromMilliseconds(background ? ElvaTo.Core.AppConfiguration.Config.BeaconBetweenScanPeriod * 3 : ElvaTo.Core.AppConfiguration.Config.BeaconBetweenScanPeriod);

        public bool IsWorking
        {
            get
            {
                try
                {
                    // All four conditions must hold, and any exception raised while checking them
                    // counts as not working. The scan loop re-reads this on every iteration.
                    return !Disabled && CheckPermissions() && _adapter != null && _adapter.IsEnabled;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private CancellationTokenSource _scanningCTS;
        private Task _scanTask;

        private bool CheckPermissions()
        {
            // Every permission listed by the Bluetooth permission helper must be granted, checked
            // against the current activity; Item1 is the permission string.
            return new Helpers.Permissions.Bluetooth().RequiredPermissions.All(x => Plugin.CurrentActivity.CrossCurrentActivity
                .Current.Activity.CheckSelfPermission(x.Item1) == Android.Content.PM.Permission.Granted);
        }


        public bool BackgroundMode
        {
            get => background;
            set
            {
                Messager.LogDebug(TAG, $"Setting background mode to {value}...");

                background = value;

                // Restarts the loop so the new scan mode and periods take effect at once.
                RefreshScanningService();
            }
        }

        /// <summary>
        /// Region ids are case-insensitive; the "All" key holds the wildcard region set by
        /// StartGeneralRanging.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, BeaconRegion> _activeRegions = new(StringComparer.InvariantCultureIgnoreCase);

        public BeaconService()
        {
        }

        /// <summary>
        /// JNI constructor, used when the runtime wraps an existing Java object for this
        /// Java.Lang.Object subclass.
        /// </summary>
        public BeaconService(nint handle, JniHandleOwnership transfer) : base(handle, transfer)
        {

        }

        /// <summary>
        /// Adapter, scanner and environment are fetched only while null, but a new scan callback is
        /// created and subscribed on every call. Failure to get the adapter or scanner, or any
        /// exception, leaves Disabled true.
        /// </summary>
        public void InitializeService()
        {
            try
            {

                Messager.LogDebug(TAG, $"Initializing BeaconService...");

                if (_adapter == null)
                {
                    var bluetoothManager = Android.App.Application.Context?.GetSystemService(global::Android.Content.Context.BluetoothService) as BluetoothManager;
                    _adapter = bluetoothManager?.Adapter;

                    if (_adapter == null)
                    {
                        Messager.LogError(TAG, $"BeaconService disabled. Reason: Bluetooth Adapter is not available");
                        Disabled = true;
                        return;
                    }
                }

                if (_scanner == null)
                {
                    _scanner = _adapter?.BluetoothLeScanner;

                    if (_scanner == null)
                    {
                        Messager.LogError(TAG, $"BeaconService disabled. Reason: BLE Scanner is not available");
                        Disabled = true;
                        return;
                    }
                }

                if (_environment == null)
                {
                    _environment = Kernel.Get<GarlatiaEnvironment>(true);
                }

                _bluetoothScanCallback = new BluetoothScanCallback();
                _bluetoothScanCallback.ScanResult += _bluetoothScanCallback_ScanResult;
                _bluetoothScanCallback.ScanFailure += _bluetoothScanCallback_ScanFailure;
                Disabled = false;
                Messager.LogInfo(TAG, $"Bluetooth LE is initialized");

                RefreshScanningService();
            }
            catch (System.Exception e)
            {
                Disabled = true;
                Messager.LogError(TAG, $" BeaconService disabled. Reason: " + e.Message + " // " + e.StackTrace);
            }
        }

        /// <summary>
        /// Turns the found devices that are Beacons into BeaconModels with id "uuid-major-minor"
        /// and schedules them on the environment. A beacon with uuid U, major 1 and minor 2 gets id
        /// "U-1-2"; an empty result is not posted.
        /// </summary>
        private void PostScanResult()
        {
            try
            {
                if (_environment == null)
                {
                    Messager.LogTrace(TAG, $"Post BLE Scan results: InitializeService wasn't called yet.");
                    return;
                }

                var scanResult = _foundDevices?.Values?.ToArray()?.OfTypeOrNull<Beacon>()?.Select(b => new BeaconModel($"{b.Uuid}-{b.Major}-{b.Minor}")
                {
                    BluetoothName = b.Name,
                    Distance = b.Distance
                })
                .ToList();

                Messager.LogTrace(TAG, $"Post BLE Scan results: {_foundDevices.Count} BLE devices, {scanResult.Count} beacons found.");

                if (scanResult.Count == 0)
                    return;

                _environment?.ScheduleTagsDetected(scanResult);
            }
            catch (Exception e)
            {
                Messager.LogError(TAG, "Post BLE Scan results Failed: " + e.Message + " // " + e.StackTrace);
            }
        }

        private void _bluetoothScanCallback_ScanResult(object sender, ScanResult e)
        {
            try
            {
                // Results without a device address are dropped, because the address is the
                // dictionary key.
                var macAddress = e.Device?.Address;

                if (string.IsNullOrEmpty(macAddress))
                    return;

                var device = BleDevice.Create(e);

                // Only devices that fall inside at least one active region are kept.
                if (_activeRegions.Values.Any(r => r.IsBeaconInRegion(device)))
                {
                    _foundDevices[macAddress] = device;
                }
            }
            catch (Exception ex)
            {
                Messager.LogError(TAG, "Bluetooth Scan Callback Failed: " + ex.Message + " // " + ex.StackTrace);
            }
        }

        private void _bluetoothScanCallback_ScanFailure(object sender, ScanFailure e)
        {
            Messager.LogWarn(TAG, $"Bluetooth Scan Failure: {e}");
        }

        private void RefreshScanningService()
        {
            Scanning();
        }

        /// <summary>
        /// Stops any running loop first, so at most one loop is active at a time, then starts a new
        /// one only when regions exist. The task re-checks these conditions because state can
        /// change before it runs.
        /// </summary>
        private void Scanning()
        {
            if (_disposed || Disabled)
                return;

            // cancel already running scanner
            if (_scanTask != null)
                StopScanning();

            if (_activeRegions.Count == 0)
                return;

            var cts = new CancellationTokenSource();
            _scanningCTS = cts;
            _scanTask = Task.Run(new Func<Task>(async () =>
            {
                if (_disposed || Disabled || _activeRegions.Count == 0) return;

                try
                {
                    // Waits for the Bluetooth permission check; a denial ends the task without
                    // scanning.
                    var result = await AppContext.PermissionsCheck<Helpers.Permissions.Bluetooth>();
                    if (!result) return;

                    if (_disposed || !IsWorking || _activeRegions.Count == 0) return;

                    Messager.LogTrace(TAG, "BLE scanning started");
                    // Filters and settings are fixed for the whole loop; later region changes take
                    // effect only through a restart.
                    var scanFilters = _activeRegions.Values.SelectMany(x => x.ToScanFilters()).ToList();

                    // Low-power scanning in the background, balanced scanning in the foreground.
                    var settings = new ScanSettings.Builder()
                        .SetScanMode(background ? ScanMode.LowPower : ScanMode.Balanced)
                        .Build();

                    // Each loop keeps its own source, and StopScanning cancels the most recently
                    // started one.
                    using (cts)
                    {
                        while (!_disposed && IsWorking && !cts.IsCancellationRequested)
                        {
                            try
                            {
                                // Cleared at the start of every window, so each post reflects only
                                // the devices seen in that window.
                                _foundDevices.Clear();
                                _scanner.StartScan(scanFilters, settings, _bluetoothScanCallback);
                                // On cancellation Delay throws. The finally block still stops the
                                // scan and posts the results, skips the pause, and the exception
                                // then leaves the loop through the outer catch.
                                await Task.Delay(ScanPeriod, cts.Token);
                            }
                            finally
                            {
                                if (!_disposed)
                                {
                                    // Stopping and posting run in finally, so a window cut short
                                    // by cancellation still reports what it found.
                                    _scanner.StopScan(_bluetoothScanCallback);
                                    PostScanResult();

                                    if (!cts.IsCancellationRequested)
                                        await Task.Delay(BetweenScanPeriod, cts.Token);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Messager.LogError(TAG, "Error during scan cycle: " + ex.Message + " // " + ex.StackTrace);
                }
                finally
                {
                    Messager.LogTrace(TAG, "BLE scanning stopped");
                }
            }));

        }

        /// <summary>
        /// Returns early before InitializeService, since there is no callback yet. Otherwise it
        /// stops the current scan, cancels the most recent loop's source, and forgets the task; the
        /// loop ends once it observes the cancellation.
        /// </summary>
        private void StopScanning()
        {
            try
            {
                if (_bluetoothScanCallback == null)
                    return;

                _scanner?.StopScan(_bluetoothScanCallback);

                _scanningCTS?.Cancel();

                // Clearing the task tells Scanning that no loop needs stopping on the next
                // restart.
                _scanTask = null;
            }
            catch (Exception e)
            {
                Messager.LogError(TAG, $"Error during stop scan: {e.Message} // {e.StackTrace}");
            }
        }


        public void Destroy()
        {
            try
            {
                // Set first so a running loop and any later Scanning call stop. It is never reset,
                // so this instance cannot scan again.
                _disposed = true;

                Messager.LogDebug(TAG, $"Destroying BeaconService");

                StopScanning();

                _adapter?.Dispose();
                _adapter = null;

                _scanner?.Dispose();
                _scanner = null;

                if (_bluetoothScanCallback != null)
                {
                    _bluetoothScanCallback.ScanResult -= _bluetoothScanCallback_ScanResult;
                    _bluetoothScanCallback.ScanFailure -= _bluetoothScanCallback_ScanFailure;
                    _bluetoothScanCallback?.Dispose();
                    _bluetoothScanCallback = null;
                }

                _foundDevices.Clear();
                _activeRegions.Clear();

                Messager.LogInfo(TAG, $"BeaconService destroyed");
            }
            catch (System.Exception e)
            {
                Messager.LogError(TAG, $" BeaconService destroy failed: " + e.Message + " // " + e.StackTrace);
            }
        }




        /// <param name="useWildcards">True overrides list and uses special wildcard for any found BLE beacon</param>
        public void StartGeneralRanging(bool useWildcards)
        {
            try
            {
                Messager.LogDebug(TAG, $"StartGeneralRanging (Wildcards={useWildcards}).");

                // Wildcard mode replaces all regions with the single "All" region; it returns
                // early when that is already the only region, so no restart happens.
                if (useWildcards)
                {
                    if (_activeRegions.Count == 1 && _activeRegions.ContainsKey("All"))
                        return;

                    Messager.LogDebug(TAG, "BeaconService starting for all ids");

                    _activeRegions.Clear();
                    _activeRegions["All"] = BeaconRegion.All;
                }
                else
                {
                    // Non-wildcard mode rebuilds the regions from the beacon UUIDs of the
                    // known-tags storage.
                    var uuids = Singleton<GarlatiaKnownTagsStorage>.Instance?.GetBeaconUuids()?.ToList();

                    _activeRegions.Clear();

                    if (uuids == null || uuids.Count == 0)
                    {
                        Messager.LogDebug(TAG, "Known geo-tags are not suitable for ranging...");
                    }
                    else
                    {
                        // The dictionary was just cleared, so this check passes for any non-empty
                        // list and every UUID gets a region.
                        if (uuids.Count != _activeRegions.Count || !uuids.All(x => _activeRegions.ContainsKey(x)))
                        {
                            Messager.LogDebug(TAG, $"BeaconService starting for ids: {string.Join(", ", uuids)}");
                            foreach (var zoneId in uuids)
                            {
                                _activeRegions[zoneId] = new BeaconRegion(zoneId);
                            }
                        }
                    }
                }

                // Restarts even when no regions remain; Scanning then stops the loop and does not
                // start a new one.
                RefreshScanningService();
            }
            catch (System.Exception e)
            {
                Messager.LogError(TAG, $" StartGeneralRanging failed: " + e.Message + " // " + e.StackTrace);
            }
        }

        public void StopGeneralRanging()
        {
            Messager.LogDebug(TAG, $"StopGeneralRanging.");

            // Clears the regions and stops the loop without restarting it.
            _activeRegions.Clear();
            StopScanning();
        }

        public void StartRanging(string id)
        {
            try
            {
                Messager.LogDebug(TAG, $"Starting ranging for region " + id + "...");

                // An id that is already active, compared case-insensitively, is ignored without a
                // restart.
                if (_activeRegions.ContainsKey(id))
                    return;

                _activeRegions[id] = new BeaconRegion(id);

                RefreshScanningService();
            }
            catch (System.Exception e)
            {
                Messager.LogError(TAG, $" StartRanging failed: " + e.Message + " // " + e.StackTrace);
            }
        }

        public void StopRanging(string id)
        {
            try
            {
                Messager.LogDebug(TAG, $"Stop ranging for region " + id + ".");

                // Unknown ids return without a restart. Otherwise the loop restarts with the
                // remaining regions, or stops when none are left.
                if (!_activeRegions.TryRemove(id, out _))
                    return;

                RefreshScanningService();

            }
            catch (System.Exception e)
            {
                Messager.LogError(TAG, $" StopRanging failed: " + e.Message + " // " + e.StackTrace);
            }
        }
    }
}
