/*
 * Holds one connection entry: host, port, credentials and flags. A new instance gets a fresh GUID
 * string as its Id and port 443.
 */
using System;
using Xamarin.Forms;

namespace ElvaTo.Models
{
    public class TaldaTecModel
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Alias { get; set; }
        public string Host { get; set; }
        public int Port { get; set; } = 443;
        public bool IgnoreCertificateErrors { get; set; }
        public bool ReadOnly { get;  set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public TaldaTecModel()
        {
        
        }
    }
}
