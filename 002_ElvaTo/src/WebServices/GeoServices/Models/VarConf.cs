/*
 * Describes one variable by name, type, access rights and a case-insensitive parameter map, with
 * cloning and value equality. SQLite's Ignore attribute keeps AccessRights and Parameters out of
 * the table mapping.
 */
using System;
using SQLite;
using ElvaTo.Core.Const;
using Net.Shared.Property;
using ElvaTo.Helpers;

namespace ElvaTo.WebServices.GeoServices.Models
{
	public class VarConf
	{
		public string Name { get; set; }
		public VariableTypes Type { get; set; }
		[Ignore]
		public VariableAccessRights AccessRights { get; set; }
		[Ignore]
		public CaseInsensitiveDictionary<string> Parameters { get; set; }

		public VarConf()
		{
			// Parameters is non-null after every constructor. AccessRights defaults to Read, which
			// the two-argument constructor keeps.
			Parameters = new CaseInsensitiveDictionary<string>();
			AccessRights = VariableAccessRights.Read;
		}

		public VarConf(string name, VariableTypes type, VariableAccessRights accessRights) : this()
		{
			Name = name;
			Type = type;
			AccessRights = accessRights;
		}

		public VarConf(string name, VariableTypes type) : this()
		{
			Name = name;
			Type = type;
		}

		public VarConf Clone()
		{
			return new VarConf
			{
				Name = Name,
				Type = Type,
				AccessRights = AccessRights,
				Parameters = new CaseInsensitiveDictionary<string>(Parameters)
			};
		}

		public override bool Equals(object obj)
		{
			// A null or non-VarConf argument gives false. Names are compared ignoring case, and
			// parameters are compared with CollectionHelper.DicsEqual.
			var var = obj as VarConf;
			return var != null &&
				   string.Equals(Name, var.Name, StringComparison.CurrentCultureIgnoreCase) &&
				   Type == var.Type &&
				   AccessRights == var.AccessRights &&
				   CollectionHelper.DicsEqual(Parameters, var.Parameters);
		}

		public override int GetHashCode()
		{
			// Combines the fields by multiply-and-add, with overflow wrapping in C#'s default
			// unchecked context. Name uses the same case-insensitive comparer as Equals, so "Name"
			// and "NAME" hash alike.
			var hashCode = 1238526047;
			hashCode = hashCode * -1521134295 + StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name ?? string.Empty);
			hashCode = hashCode * -1521134295 + Type.GetHashCode();
			hashCode = hashCode * -1521134295 + AccessRights.GetHashCode();
			// Pair hashes are summed, so equal dictionaries enumerated in different
			// orders give the same hash.
			var parametersHash = 0;
			foreach (var pair in Parameters)
			{
				parametersHash += StringComparer.CurrentCultureIgnoreCase.GetHashCode(pair.Key ?? string.Empty) * -1521134295
					+ StringComparer.CurrentCulture.GetHashCode(pair.Value ?? string.Empty);
			}
			hashCode = hashCode * -1521134295 + parametersHash;
			return hashCode;
		}
	}
}
