/*
 * Data quality codes 0 to 7, each with a resource key for its display text. The numbers are not
 * grouped by kind: GoodLocalOverride (3) sits between BadOutOfService (2) and BadCommFailure (4),
 * so a numeric range cannot separate good from bad.
 */
using ElvaTo.Helpers;

namespace ElvaTo.Core.Const
{
    public enum Quality
    {
        [Description(ResourceKey = "EnumQualityGood")]
        Good = 0,

        [Description(ResourceKey = "EnumQualityBad")]
        Bad = 1,

        [Description(ResourceKey = "EnumQualityBadOutOfService")]
        BadOutOfService = 2,

        [Description(ResourceKey = "EnumQualityGoodLocalOverride")]
        GoodLocalOverride = 3,

        [Description(ResourceKey = "EnumQualityBadCommFailure")]
        BadCommFailure = 4,

        [Description(ResourceKey = "EnumQualityUncertain")]
        Uncertain = 5,

        [Description(ResourceKey = "EnumQualityUncertainEUHighLimitExceeded")]
        UncertainEUHighLimitExceeded = 6,

        [Description(ResourceKey = "EnumQualityUncertainEULowLimitExceeded")]
        UncertainEULowLimitExceeded = 7
    }
}
