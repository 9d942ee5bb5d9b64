/*
 * Builds the list's data templates for text and audio message cells. Each new cell binds its width
 * and color to this view's Manager.HalfPageWidth and ChatColor values, so later changes to those
 * values reach every cell.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Core;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Views;

namespace ElvaTo.Messaging.Pages
{
    public partial class MessagesListView : ContentView, IDisappearable, IDisposable
    {
        private DataTemplate CreateTextMessageTemplate()
        {
            // The factory runs for each cell the list creates, so every new cell gets its own
            // bindings.
            return new DataTemplate(() =>
            {
                var cell = new TextMessageCell();
                cell.SetBinding(MessageCellBase.ManagerProperty, new Binding("Manager", source: this));
                cell.SetBinding(MessageCellBase.CellWidthProperty, new Binding("Manager.HalfPageWidth.Value", source: this));
                cell.SetBinding(MessageCellBase.UserColorProperty, new Binding("ChatColor.Value", source: this));
                return cell;
            });
        }

        private DataTemplate CreateAudioMessageTemplate()
        {
            return new DataTemplate(() =>
            {
                // Unlike text cells, no Manager binding is set here.
                var cell = new AudioMessageCell();
                cell.SetBinding(MessageCellBase.CellWidthProperty, new Binding("Manager.HalfPageWidth.Value", source: this));
                cell.SetBinding(MessageCellBase.UserColorProperty, new Binding("ChatColor.Value", source: this));
                return cell;
            });
        }
    }
}
