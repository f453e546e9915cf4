/*
 * Base content page that takes its background from app resources and, while visible, forwards
 * connectivity messages to a ViewModelExtended binding context. At the navigation root, a back
 * press prompts the user and can ask the socket service to sleep before the app closes.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    public class ViewExtended : ContentPage
    {

        bool _quitterappli;
        public ViewExtended()
        {
            // Requires a Color entry under this key in the application resources, or the cast
            // fails.
            BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"];
        }

        /// <summary>
        /// Runs as async void, so callers continue without waiting. A Sleep call that returns false
        /// and one that throws both show the same follow-up alert, and only Android then closes the
        /// app.
        /// </summary>
        public async void HandleSleepOnExit()
        {
            var response = await DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("quitetsleep"), Traduction.Traduire("yes"), Traduction.Traduire("no"));

            if (response)
            {
                try
                {
                    var resp = DependencyService.Get<IConnectivitySocket>().Sleep();
                    if (!resp)
                    {
                        await DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("enlevebat"), Traduction.Traduire("ok"));
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert(Traduction.Traduire("quitappli"), Traduction.Traduire("enlevebat"), Traduction.Traduire("ok"));
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IGeneralService>().CloseApp();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {

            if (_quitterappli)
            {
                return false;
            }
            var nav = DependencyService.Get<NavigationService>();
            // At the root of the stack the exit prompt starts without being awaited, and Pop still
            // runs afterwards. Returning true marks the press as handled.
            if (!nav.CanGoBack)
            {
                HandleSleepOnExit();
            }


            nav.Pop(true);

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription lasts only while the page is shown, because OnDisappearing
            // unregisters the same handler.
            Messenger.Default.Register<ConnectivityMsg>(this, ReceivedMsg);
            (BindingContext as ViewModelExtended)?.OnAppearing();

        }

        private void ReceivedMsg(ConnectivityMsg obj)
        {
            (BindingContext as ViewModelExtended)?.OnConnectivityChanged();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Messenger.Default.Unregister<ConnectivityMsg>(this, ReceivedMsg);
            (BindingContext as ViewModelExtended)?.OnDisappearing();
        }
    }
}
