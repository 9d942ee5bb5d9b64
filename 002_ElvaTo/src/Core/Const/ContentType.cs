/*
 * Kinds of contact content, each named action with a resource key for its display text.
 */
using ElvaTo.Helpers;

namespace ElvaTo.Core.Const
{
    public enum ContentType
    {
        [Description(ResourceKey = "EnumContentTypeEmail")]
        Email,

        [Description(ResourceKey = "EnumContentTypeWebAddress")]
        WebAddress,

        [Description(ResourceKey = "EnumContentTypePhoneNumber")]
        PhoneNumber,

        [Description(ResourceKey = "EnumContentTypeSMS")]
        SMS,

        [Description(ResourceKey = "EnumContentTypeSMSPhoneNumber")]
        SMSPhoneNumber,

        /// <summary>
        /// The explicit 5 follows SMSPhoneNumber's implicit 4, so the values run 0 to 5 in order;
        /// None has no description.
        /// </summary>
        None = 5
    }
}
