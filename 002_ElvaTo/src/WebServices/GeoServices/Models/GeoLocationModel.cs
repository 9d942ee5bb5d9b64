/*
 * Describes a location in a dotted name hierarchy, together with the actions defined for it, the
 * tags attached to it, its coordinates and an optional score. DeepEquals matches actions by full
 * name and checks every stored field of each one. Equals and GetHashCode use only the full name,
 * the description and the action list sorted by ActionFullName.
 */
using ElvaTo.Models;
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json;

namespace ElvaTo.WebServices.GeoServices.Models
{
    public class GeoLocationModel
    {
        #region Properties

        [JsonIgnore]
        public TaldaTec Source { get; set; }

        /// <summary>
        /// Dot-joins ParentName and Name, so "Site" and "Hall" give "Site.Hall"; without a parent
        /// the result is Name alone.
        /// </summary>
        public string FullName 
        {
            get 
            {
                if (!string.IsNullOrEmpty(ParentName))
                    return ParentName + "." + Name;
                return Name;
            }
        }

        public string Name { get; set; }

        public string DisplayText 
        {
            get
            {
                if (!string.IsNullOrEmpty(Description))
                    return Description;
                return Name;
            }
        }

        public string ParentName { get; set; }

        [Obsolete]
        public string DescriptionLang0 { get; set; }

        [Obsolete]
        public string DescriptionLang1 { get; set; }

        public string Description { get; set; }

        #region Attached Tags result

        /// <summary>
        /// Nullable, so a location with no score can be told apart from one scored 0.
        /// </summary>
        public double? Score { get; set; }

        public double DefinedX { get; set; }

        public double DefinedY { get; set; }

        public double DefinedZ { get; set; }

        public string ComputedBranch { get; set; }

        #endregion Attached Tags result

        #region Available Actions

        public List<GeoActionModel> DefinedActions { get; set; }

        #endregion Available Actions

        #region List of tags and configuration

        public List<GeoLocationTagModel> LocationTags { get; set; }
        
        #endregion List of tags and configuration

        #endregion Properties

        #region Constructors
        
        /// <summary>
        /// Both lists start empty, because DeepEquals reads DefinedActions.Count without a null
        /// check.
        /// </summary>
        public GeoLocationModel()
        {
            DefinedActions = new List<GeoActionModel>();
            LocationTags = new List<GeoLocationTagModel>();
        }

        /// <summary>
        /// Check equality of two locations including their defined actions
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool DeepEquals(GeoLocationModel other)
        {
            // The counts must match. Then each action here is paired with the first action in
            // other whose ActionFullName matches ignoring case; when no match exists the pair is
            // null, which makes that action's DeepEquals false. With duplicate full names, every
            // duplicate is compared against the same first match. Score, the coordinates and
            // LocationTags are not compared.
            return other != null
                && Source == other.Source
                && Name == other.Name
                && ParentName == other.ParentName
                && Description == other.Description
                && ComputedBranch == other.ComputedBranch
                && DefinedActions.Count == other.DefinedActions.Count
                && DefinedActions.All(a => a.DeepEquals(other.DefinedActions.FirstOrDefault(x => string.Equals(a.ActionFullName, x.ActionFullName, StringComparison.CurrentCultureIgnoreCase))));
        }

        public override bool Equals(object obj)
        {
            var o = obj as GeoLocationModel;
            // Source, ComputedBranch, Score, the coordinates and LocationTags do not affect
            // equality, and the actions are sorted by ActionFullName so list order does not
            // matter.
            if (o != null
                && FullName == o.FullName
                && Description == o.Description
                && Helpers.CollectionHelper.CollectionsEqual(DefinedActions?.OrderBy(x => x.ActionFullName), o.DefinedActions?.OrderBy(x => x.ActionFullName)))
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 515290257;

            // FullName is hashed ignoring case, which still gives equal hashes for the
            // case-sensitively equal names that Equals accepts. Each action then adds its own
            // GetHashCode in the sorted order.
            hashCode = (hashCode * -1521134295) + StringComparer.CurrentCultureIgnoreCase.GetHashCode(FullName ?? string.Empty);
            hashCode = (hashCode * -1521134295) + StringComparer.CurrentCulture.GetHashCode(Description ?? string.Empty);

            foreach (var o in DefinedActions?.OrderBy(x => x.ActionFullName) ?? Enumerable.Empty<GeoActionModel>())
            {
                hashCode = (hashCode * -1521134295) + (o != null ? o.GetHashCode() : 0);
            }
            return hashCode;
        }

        #endregion Constructors
    }

    /// <summary>
    /// Links a tag, by TagName, to a location by its full name, with an optional distance limit.
    /// </summary>
    public class GeoLocationTagModel
    {
        public string LocationFullName { get; set; }

        public string TagName { get; set; }

        public double? MaxDistance { get; set; }
    }
}
