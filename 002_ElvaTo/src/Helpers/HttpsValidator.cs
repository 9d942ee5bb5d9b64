using System;
using System.Threading.Tasks;
using ElvaTo.Resources;
using Net.Shared.Helpers;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Checks the address of a server account before connecting to it.
    /// </summary>
    public static class HttpsValidator
    {
        /// <summary>
        /// The port without blanks, 443 when none is given; anything but a number from 1 to 65535
        /// is refused.
        /// </summary>
        public static string ValidatePort(string port)
        {
            port = port?.Trim();
            if (string.IsNullOrEmpty(port))
                return "443";
            if (!int.TryParse(port, out var number) || number < 1 || number > 65535)
                throw new Exception(AppResources.ExceptionInvalidInput.TryFormat(AppResources.LabelPort));
            return number.ToString();
        }

        /// <summary>
        /// True for a well-formed https address; result is the address checked.
        /// </summary>
        public static bool ValidateHttps(string hostname, out string result)
        {
            result = hostname;
            return Uri.TryCreate(hostname, UriKind.Absolute, out var uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && Uri.CheckHostName(uri.Host) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// Asks the user whether to connect to an address that failed the check.
        /// </summary>
        public static Task<bool> ConfirmScheme(string result) => Messager.Question(AppResources.QuestionServerNotValid, result);
    }
}
