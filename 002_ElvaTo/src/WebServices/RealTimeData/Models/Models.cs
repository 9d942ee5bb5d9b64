/*
 * Data shapes exchanged as JSON with the real-time data service, with Newtonsoft attributes fixing
 * the wire names. BrowsingRequest and BrowsingResult carry paged branch browsing: a result holds
 * one page of BrowsingObject entries plus an iterator whose VariableName identifies the next page.
 * The remaining classes hold subscription replies and poll updates.
 */
using ElvaTo.Core.Const;
using ElvaTo.Models;
using ElvaTo.WebClient.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ElvaTo.WebServices.RealTimeData.Models
{
    /// <summary>
    /// The exploration model.
    /// </summary>
    public class BrowsingRequest
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public VariableTypes[] Type { get; set; }

        [Newtonsoft.Json.JsonProperty("depth")]
        public int Depth { get; set; }

        [Newtonsoft.Json.JsonProperty("size")]
        public int Size { get; set; }

        [Newtonsoft.Json.JsonProperty("offset")]
        public int Offset { get; set; }

        [Newtonsoft.Json.JsonProperty("continuationPoint")]
        public string ContinuationPoint { get; set; }

        /// <summary>Gets the variable name.</summary>
        /// <value>The full name of the variable.</value>
        [Newtonsoft.Json.JsonProperty("variableName")]
        public string VariableName { get; set; }
    }

    public class BrowsingResult
    {
        /// <summary>
        /// Reuses the request shape as a continuation marker. RealTimeDataWebClient.BrowseVariables
        /// sends this iterator's VariableName back to fetch the following page.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("variableCollectionIterator")]
        public BrowsingRequest VariableCollectionIterator { get; set; }

        [Newtonsoft.Json.JsonProperty("variableCollections")]
        public List<BrowsingObject> VariableCollections { get; set; }
    }

    public class BrowsingObject
    {
        [Newtonsoft.Json.JsonProperty("branches")]
        public string[] Branches { get; set; }

        [Newtonsoft.Json.JsonProperty("variableType")]
        public VariableTypes VariableType { get; set; }

        [Newtonsoft.Json.JsonProperty("variableName")]
        public string VariableName { get; set; }

        [Newtonsoft.Json.JsonProperty("isReadOnly")]
        public bool IsReadOnly { get; set; }

        [Newtonsoft.Json.JsonProperty("isLeaf")]
        public bool IsLeaf { get; set; }

        [Newtonsoft.Json.JsonProperty("label")]
        public string Label { get; set; }

        [Newtonsoft.Json.JsonProperty("collectionRecordSize")]
        public int CollectionRecordSize { get; set; }

        [Newtonsoft.Json.JsonProperty("depthLevel")]
        public int DepthLevel { get; set; }

        /// <summary>
        /// Falls back to VariableName when Label is null, empty or whitespace only. For example,
        /// Label "  " with VariableName "Tank.Level" shows "Tank.Level".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DisplayName => !string.IsNullOrWhiteSpace(Label) ? Label : VariableName;

        /// <summary>
        /// This and the next two properties are JsonIgnore, so they keep their defaults after
        /// deserialization and never go on the wire; they hold local state only.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Bookmarked { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool Trended { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public TaldaTec Source { get; set; }
    }

    public class RealTimeSubscriptionResult
    {
        /// <summary>
        /// These members have no JsonProperty attribute, so their JSON names come from the C# names
        /// as written. Subscribe treats a missing or empty subscriptionId as a failed subscription.
        /// </summary>
        public string subscriptionId { get; set; }
        public Result Result { get; set; }
        public List<Result> subscriptionResults { get; set; }
    }

    public class RealTimePollingResult
    {
        public Result Result { get; set; }
        public int Index { get; set; }
        public List<PollingVariableValue> Values { get; set; }
    }

    public class PollingVariableValue : VariableValueBase
    {
        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
        [Newtonsoft.Json.JsonProperty("properties")]
        public string[] Properties { get; set; }
    }
}
