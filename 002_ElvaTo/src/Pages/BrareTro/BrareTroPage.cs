/*
 * Builds a page whose whole content is a WebContentView, created from a content name, a URI with
 * optional headers, a server, or an action with its parameters, branch and server. The page
 * forwards its appearing and disappearing to that content when it implements IDisappearable. On
 * disposal it disposes the content, then itself, then raises Closed.
 */
using System;
using System.Collections.Generic;

using ElvaTo.Interfaces;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Models;

using Xamarin.Forms;

using Net.Shared.Property;

namespace ElvaTo.Pages.BrareTro {

    public class BrareTroPage : RootPage {

        private bool disposed;

        // custom events

        public event EventHandler Closed;

        // constructors

        public BrareTroPage() : base() {

        }

		/// <summary>
		/// Unlike the URI, server and action constructors, this one leaves the navigation bar and
		/// padding at their defaults.
		/// </summary>
		public BrareTroPage(string contenFullName) {
            Content = new WebContentView(contenFullName);
		}

        public BrareTroPage(Uri uri, Dictionary<string, string> headers = null) {

            // The navigation bar is shown only on iOS; on Android it is hidden and a 48-unit top
            // padding is applied instead.
            NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS));
            if (Device.RuntimePlatform == Device.Android) {
                Padding = new Thickness(0, 48, 0, 0);
            }

            Content = new WebContentView(uri, headers);

        }

        public BrareTroPage(TaldaTec server) {

            NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS));
            if (Device.RuntimePlatform == Device.Android) {
                Padding = new Thickness(0, 48, 0, 0);
            }

            Content = new WebContentView(server);

        }

        public BrareTroPage(ActionTypes actionType, CaseInsensitiveDictionary<string> actionParameters, string computedBranch, TaldaTec server) {

            NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS));
            if (Device.RuntimePlatform == Device.Android) {
                Padding = new Thickness(0, 48, 0, 0);
            }

            Content = new WebContentView(actionType, actionParameters, computedBranch, server);

        }

        //  virtual methods

        protected override void OnAppearing() {
            base.OnAppearing();
            if (Content is IDisappearable content) {
                content.OnAppearing();
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            if (Content is IDisappearable content) {
                content.OnDisappearing();
            }
        }

        // public methods

        public override void Dispose() {

            // The flag makes disposal run once, so repeated calls return early and Closed is
            // raised at most once.
            if (disposed) {
                return;
            }

            disposed = true;

            if (Content is IDisposable content) {
                content.Dispose();
            }

            base.Dispose();

            // Closed fires only after the content and base page are disposed.
            Closed?.Invoke(this, EventArgs.Empty);

        }

    }

}
