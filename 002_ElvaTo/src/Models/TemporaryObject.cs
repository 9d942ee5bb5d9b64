/*
 * Models a detected object that is identified by PhysicalID and timestamped when it is created or
 * updated. The age of that timestamp can be compared against a virtual expiration period. Equality
 * and hashing both ignore case using the current culture and also need the exact same runtime
 * type. Subclasses extend Clone by overriding CopyTo.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Net.Shared.Property;

// The Android library's tag models (BeaconModel) override the internal expiration periods below.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ElvaToLibDroid")]

namespace ElvaTo.Models
{
	public class TemporaryObject
	{
		public static readonly TemporaryObjectEqualityComparer EqualityComparer = new TemporaryObjectEqualityComparer();

		[JsonIgnore]
		public ValueProperty<string> DisplayName
		{
			get;
			private set;
		} = new ValueProperty<string>();

		public string Name
		{
			get;
			set;
		}

		public string PhysicalID
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}

		public double BatteryLevel
		{
			get;
			set;
		}

		public double Distance
		{
			get;
			set;
		}

		[JsonIgnore]
		public bool IsKnown
		{
			get;
			set;
		}

		[JsonIgnore]
		public string Text
		{
			// Falls back to Name when Description is null or empty.
			get { return string.IsNullOrEmpty(Description) ? Name : Description; }
		}

		public virtual string Image
		{
			get { return null; }
		}

		public virtual string Info
		{
			get { return null; }
		}

		/// <summary>
		/// Reset to UtcNow by Update. LastScan exposes it as a DateTimeOffset with zero offset.
		/// </summary>
		internal DateTime CreatedDate = DateTime.UtcNow;

		public DateTimeOffset? LastScan
		{
			get { return CreatedDate; }
		}

		/// <summary>
		/// Both default to 35 * 1000.0, i.e. 35000, and the endpoint is ignored here.
		/// </summary>
		internal virtual double GetExpirationPeriod(string endpoint) => 35 * 1000.0;
		internal virtual double GetCustomExpirationPeriod() => 35 * 1000.0;

		public TemporaryObject()
		{

		}

		protected TemporaryObject(string id)
		{
			PhysicalID = id;
		}

		/// <summary>
		/// Only refreshes the timestamp; gt is not read in this base version.
		/// </summary>
		public virtual void Update(TemporaryObject gt)
		{
			CreatedDate = DateTime.UtcNow;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// An instance of a subclass never equals a base instance, even with the same
			// PhysicalID.
			return ((obj.GetType() == GetType()) && Equals((TemporaryObject)obj));
		}

		protected bool Equals(TemporaryObject other)
		{
			return String.Equals(PhysicalID, other.PhysicalID, StringComparison.CurrentCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			return PhysicalID == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(PhysicalID);
		}

		public virtual TemporaryObject Clone()
		{
			return CopyTo(new TemporaryObject());
		}

		protected virtual TemporaryObject CopyTo(TemporaryObject obj)
		{
			obj.Name = Name;
			obj.PhysicalID = PhysicalID;
			obj.Description = Description;
			obj.BatteryLevel = BatteryLevel;
			obj.Distance = Distance;

			// Copying CreatedDate gives the clone the same age rather than a fresh timestamp.
			obj.CreatedDate = CreatedDate;
			obj.IsKnown = IsKnown;
			// Copies the value into the clone's own ValueProperty instance.
			obj.DisplayName.Value = DisplayName.Value;
			
			return obj;
		}
	}
}
