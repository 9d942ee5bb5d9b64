/*
 * Creates tile view models for a messaging page: metadata that is a (TaldaTec, Message, XElement)
 * tuple becomes a MessagingTileViewModel bound to Manager, and anything else is passed to the base
 * factory. Manager must be set before any call.
 */
using System;
using System.Xml.Linq;
using Messaging.Shared.ViewModels;
using Messaging.Shared.Models;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Models;

namespace ElvaTo.Messaging.Views
{
    public class MixedTilesFactory : ActionTilesFactory
    {
        public MessagesPageContext Manager { get; set; }

        public MixedTilesFactory(ImageCacheManager cacheManager) : base(cacheManager)
        {
            
        }
        public override IActionTileViewModel GenerateViewModel(object metadata)
        {
            if (Manager == null)
            {
                // The check runs before the metadata type test, so every call fails while Manager
                // is unset.
                throw new NotImplementedException("Manager is null");
            }

            // The tuple must be ordered server, message, element; any other shape falls through to
            // the base factory.
            if (!(metadata is ValueTuple<TaldaTec, Message, XElement> data))
            {
                return base.GenerateViewModel(metadata);
            }

            IActionTileViewModel viewModel = new MessagingTileViewModel(_cacheManager, Manager, data.Item1, data.Item2, data.Item3);

            return viewModel;
        }
    }
}
