/*
 * Pairs one configured variable property with its latest value text and a content type taken from
 * the configuration's text tag. CheckProperties in the provider overwrites Value on each response.
 */
using System;
using ElvaTo.Core.Const;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.VariableDetails.Dependencies
{
    public class VariablePropertyWithValue
    {
        public VariableProperty Property { get; set; }
        public string Value { get; set; }
        public ContentType ContentType { get; set; }

        /// <summary>
        /// The full strings are compared, so "SMS" and "SMSPhoneNumber" cannot match each other.
        /// For example, "sms" maps to SMS and "Fax" maps to None.
        /// </summary>
        public VariablePropertyWithValue(VariablePropertyConfiguration conf)
        {
            Property = conf.Property;
            // The content type is matched ignoring case. Null or any unknown text maps to None.
            ContentType = conf.ContentType == null ? ContentType.None :
                conf.ContentType.Equals("Email", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.Email :
                conf.ContentType.Equals("WebAddress", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.WebAddress :
                conf.ContentType.Equals("PhoneNumber", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.PhoneNumber :
                conf.ContentType.Equals("SMS", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.SMS :
                conf.ContentType.Equals("SMSPhoneNumber", StringComparison.CurrentCultureIgnoreCase) ?
                ContentType.SMSPhoneNumber :
                ContentType.None;
        }
    }
}
