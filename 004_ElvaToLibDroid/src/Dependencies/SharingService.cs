/*
 * Offers QR and NFC as the sharing choices, yielded lazily as localized labels in that order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Models;
using ElvaTo.Interfaces;
using Xamarin.Forms;
using ElvaTo.Resources;

namespace ElvaTo.Lib.Droid.Dependencies
{
    public class SharingService : ISharingService
    {
        public IEnumerable<string> GetSupportedSharingServices()
        {
            yield return AppResources.LabelShareQR;
            yield return AppResources.LabelShareNFC;
        }

        public async Task Share(string service, TaldaTec mServer)
        {
            await Task.Yield();
        }
    }
}
