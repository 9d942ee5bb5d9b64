/*
 * Builds tile view models for messaging tiles from tuple metadata, using the page context that
 * must be assigned to Manager beforehand.
 */
using System;

using Xamarin.Forms;

using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Garlatia.ActionViews;

using Messaging.Shared.Models;
using Messaging.Shared.ViewModels;

using System.Xml.Linq;

namespace ElvaTo.Messaging.Views
{
	public class MessagingTilesFactory : ActionTilesFactory
	{
		public MessagesPageContext Manager { get; set; }
		public MessagingTilesFactory(ImageCacheManager cacheManager) : base(cacheManager)
		{
		}
		public override IActionTileViewModel GenerateViewModel(object metadata)
		{
			// Manager is checked before the metadata, so a missing Manager throws even for
			// metadata that would otherwise return null.
			if(Manager == null) {
				throw new NotImplementedException("Manager is null");
			}
			// Metadata must be exactly an (TaldaTec, Message, XElement) tuple. Anything else
			// yields no view model.
			if (!(metadata is ValueTuple<TaldaTec, Message, XElement> tileData))
				return null;
			// The tuple items are passed in order, after the base cache manager and Manager.
			return new MessagingTileViewModel(_cacheManager, Manager, tileData.Item1, tileData.Item2, tileData.Item3);
		}
	}
}
