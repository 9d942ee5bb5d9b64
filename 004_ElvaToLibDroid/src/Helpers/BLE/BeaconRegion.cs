/*
 * Describes a scan region from a text identifier and turns it into Android scan filters. The
 * identifier is either the wildcard "All", a bare GUID, or a GUID followed by major and minor
 * numbers. The constructor parses it into GUID, major and minor values plus their Identifier
 * forms. ToScanFilters feeds the Identifier forms through a shared parser, while IsBeaconInRegion
 * compares the plain values against a detected beacon. Equality and hashing use only the
 * identifier text, ignoring case.
 */
using Android.Bluetooth.LE;
using Android.OS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElvaTo.Lib.Droid.Helpers.BLE {
    /// <summary>
    /// Region simply defines an identifier associated with a region. Also contains the major
    /// and minor values (hence the name "region").
    /// 
    /// This object is sent to the ranging and beacon monitoring API, which will use this to discern which beacons have been
    /// detected within a certain region.
    /// 
    /// See https://github.com/AltBeacon/android-beacon-library/blob/master/lib/src/main/java/org/altbeacon/beacon/Region.java for details.
    /// </summary>
    public class BeaconRegion {
		public const string WildcardId = "All";

		/// <summary>
		/// Indicates if this region represents all iBeacons.
		/// </summary>
		/// <value><c>true</c> if all; otherwise, <c>false</c>.</value>
		public bool IsAll => string.Equals(Identifier, WildcardId, StringComparison.CurrentCultureIgnoreCase);
		public string Identifier { get; }
		public Identifier ProximityId { get; }
		public Identifier MajorId { get; }
		public Identifier MinorId { get; }
		public Guid Uuid { get; }
		public ushort? Major { get; }
		public ushort? Minor { get; }
		public static readonly BeaconRegion All = new BeaconRegion("All");
		/// <summary>
		/// A single parser built from BEACON_LAYOUT, shared by every region.
		/// </summary>
		private static readonly List<BeaconParser> Parsers = 
			new List<BeaconParser> { 
				new BeaconParser().SetBeaconLayout(BeaconParser.BEACON_LAYOUT) 
		};

		/// <summary>
		/// The wildcard yields one empty filter that matches every result. Otherwise each
		/// ScanFilterData becomes one filter: a 16-bit service UUID is placed into a fixed 128-bit
		/// template, a 128-bit UUID is rebuilt from its stored bytes, and with neither the filter
		/// matches on manufacturer data and mask.
		/// </summary>
		public List<ScanFilter> ToScanFilters() {
			if (!IsAll) {
				var result = Parsers.SelectMany(parser => {
					return parser.CreateScanFilterData(ProximityId, MajorId, MinorId)
								.Select(sfd => {
									var builder = new ScanFilter.Builder();
									if (sfd.serviceUuid != null) {
										builder.SetServiceUuid(ParcelUuid.FromString(string.Format("0000{0:X4}-0000-1000-8000-00805f9b34fb", sfd.serviceUuid)),
															   ParcelUuid.FromString("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"));
									} else if (sfd.serviceUuid128Bit.Length > 0) {
										var uuidString = ElvaTo.Lib.Droid.Helpers.BLE.Identifier.FromBytes(sfd.serviceUuid128Bit, 0, 16, true).ToString();
										builder.SetServiceUuid(ParcelUuid.FromString(uuidString),
															   ParcelUuid.FromString("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"));
									} else {
										builder.SetServiceUuid(null);
										builder.SetManufacturerData(sfd.manufacturer, sfd.filter, sfd.mask);
									}
									return builder.Build();
								}
							   );
				}).ToList();

				return result;
			} else {
				return new List<ScanFilter> {
					new ScanFilter.Builder().Build()
				};
			}
		}

		public BeaconRegion(string identifier) {
			Identifier = identifier;
			if (IsAll) {
				return;
			}

			// A bare GUID sets only the proximity values; Major and Minor stay null, so
			// IsBeaconInRegion then matches on UUID alone.
			if (Guid.TryParse(identifier, out Guid guid)) {
				Uuid = guid;
				ProximityId = ElvaTo.Lib.Droid.Helpers.BLE.Identifier.ParseGuid(guid);
				return;
			}

			// Matches a lowercase GUID followed by -major-minor, so a trailing -1-2 gives Major 1
			// and Minor 2. A number above 65535 fails ushort parsing and leaves that value null,
			// and an identifier matching neither form keeps every value unset.
			var m = Regex.Match(identifier, "([a-f0-9]{8}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{12})-(\\d+)-(\\d+)");
			if (m.Success) {
				if (Guid.TryParse(m.Groups[1].Value, out Guid b)) {         //-- The guid is embedded in the identifier, so we need to parse it out.
					Uuid = b;
					ProximityId = ElvaTo.Lib.Droid.Helpers.BLE.Identifier.ParseGuid(b);
				}
				if (ushort.TryParse(m.Groups[2].Value, out ushort ma)) {
					Major = ma;
					MajorId = ElvaTo.Lib.Droid.Helpers.BLE.Identifier.FromInt(ma);
				}

				if (ushort.TryParse(m.Groups[3].Value, out ushort mi)) {
					Minor = mi;
					MinorId = ElvaTo.Lib.Droid.Helpers.BLE.Identifier.FromInt(mi);
				}
				return;
			}
		}

		/// <summary>
		/// Throws when Major is 0, and when Minor is set without Major or is 0.
		/// </summary>
		public void Validate() {
			if (Major != null && Major < 1)
				throw new ArgumentException("Invalid Major Value");
			if (Minor != null) {
				if (Major == null)
					throw new InvalidOperationException("You must provide a major value if you are setting minor");
				if (Minor < 1 || Minor > 65535)
					throw new InvalidOperationException("Invalid Minor Value");
			}
		}

		/// <summary>
		/// Checks in order: null device, wildcard, beacon type, UUID, then major and minor. A
		/// region with a major but no minor accepts any minor, and a device that is not a Beacon
		/// never matches a specific region.
		/// </summary>
		public bool IsBeaconInRegion(BleDevice device) {
			if (device == null)
				return false;

			if (IsAll)
				return true;

			if (device is Beacon beacon) {
				if (Uuid != beacon.Uuid)
					return false;

				if (Major == null && Minor == null)
					return true;

				if (Major != beacon.Major)
					return false;

				if (Minor != null && Minor != beacon.Minor)
					return false;

				return true;
			}

			return false;
		}

        #region Equality
        /// <summary>
        /// Both overloads compare Identifier case-insensitively under the current culture, which
        /// matches GetHashCode.
        /// </summary>
        public override bool Equals(object obj) {
            return (obj as BeaconRegion)?.Equals(this) ?? false;
        }

        public bool Equals(BeaconRegion other) {
            return string.Equals(Identifier, other?.Identifier, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode() {
            return Identifier == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Identifier);
        }
        #endregion

        public override string ToString() {
			return $"[Identifier: {Identifier} - UUID: {Uuid} - Major: {Major.GetValueOrDefault()} - Minor: {Minor.GetValueOrDefault()}]";
		}
	}
}
