using System;
using ElvaTo.Core.Const;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.VariableDetails.Dependencies
{
    /// <summary>
    /// One configured property, paired with the latest text value read for it.
    /// </summary>
    public class VariablePropertyWithValue
    {
        public VariableProperty Property { get; set; }
        public string Value { get; set; }
        public ContentType ContentType { get; set; }

        public VariablePropertyWithValue(VariablePropertyConfiguration conf)
        {
            Property = conf.Property;
            // The content type is matched ignoring case. "SMS" maps to SMSAutoDetect, while null
            // or any unknown text maps to Other.
            ContentType = conf.ContentType == null ? ContentType.Other :
                conf.ContentType.Equals("Email", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.Email :
                conf.ContentType.Equals("WebAddress", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.WebAddress :
                conf.ContentType.Equals("PhoneNumber", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.PhoneNumber :
                conf.ContentType.Equals("SMS", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.SMSAutoDetect :
                conf.ContentType.Equals("SMSPhoneNumber", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.SMSPhoneNumber :
                ContentType.Other;
        }
    }
}
