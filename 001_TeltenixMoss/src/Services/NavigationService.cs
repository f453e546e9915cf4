/*
 * Wraps Xamarin.Forms navigation for the app's view models: pages are built through ViewFactory
 * from a view model, type or instance, then pushed, made root or shown modally. _navigation is
 * captured only when a page becomes root under a new NavigationPage, and the stack walks read it.
 * Pushes set _isNavigating until the new page has appeared for 200 ms. Pop refuses while that flag
 * is set or within 250 ms of the previous back, so quick repeated taps pop a single page. Pages
 * leaving the stack are disposed when they implement IDisposable.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Teltenix.Moss.Models;
using Plugin.Connectivity;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Services.NavigationService))]
namespace Teltenix.Moss.Services
{
	public class NavigationService
	{
		private INavigation _navigation;
		private bool _isNavigating;
		private TimeSpan _lastBack = TimeSpan.Zero;

		public bool CanGoBack
		{
			get
			{
				if (_navigation == null || _navigation.NavigationStack == null)
					return false;

				// Any open modal counts as something to go back from; otherwise false means only
				// the root page is on the stack.
				if (_navigation?.ModalStack?.Count > 0)
					return true;

				return _navigation.NavigationStack.Count != 1;
			}
		}

		public async Task<bool> Pop(bool animated = true)
		{
			if (!CanGoBack)
				return false;

			if (_isNavigating)
				return false;

			// A back request closer than 250 ms to the last accepted one is dropped.
			var now = TimeSpan.FromTicks(DateTime.Now.Ticks);
			if ((now - _lastBack).TotalMilliseconds < 250)
				return false;

			_lastBack = now;

            // The check reads _navigation, but the pop goes through MainPage's navigation; after a
            // NavigationRoot push both belong to the same NavigationPage.
            if (_navigation?.ModalStack?.Count > 0)
            {
                DisposePage(await Application.Current.MainPage.Navigation.PopModalAsync(animated));
            }
            else
            {
                var page = await Application.Current.MainPage.Navigation.PopAsync(animated);
                DisposePage(page);
            }
            return true;
		}

		public Page Peek()
		{
			if (_navigation == null || _navigation.NavigationStack == null)
				return null;

			return _navigation.NavigationStack.LastOrDefault();
		}

		public async Task<TViewModel> Push<TViewModel>(NavigationOptions options = NavigationOptions.Default) where TViewModel : ViewModelExtended, new()
		{
			var vf = DependencyService.Get<ViewFactory>();

			var view = vf.GetView<TViewModel>();

			await NavigateToPage(view, null, options);

			// The cast assumes the factory bound the view to a TViewModel.
			return (TViewModel)view.BindingContext;
		}

        // Naviguer vers une Page (option  default = pushAsync)
        public async Task Push(ViewModelExtended vm, NavigationOptions options = NavigationOptions.Default)
		{
			var page = DependencyService.Get<ViewFactory>().GetView(vm);

            await NavigateToPage(page, null, options);	
	    }

        // Naviguer vers une Page (option  default = pushAsync)
        public async Task Push(Type viewmodelType, NavigationOptions options = NavigationOptions.Default)
		{
			var page = DependencyService.Get<ViewFactory>().GetFromType<Page>(viewmodelType);

			await NavigateToPage(page, null, options);
		}

        // Naviguer vers une Page (option  default = pushAsync)
        public async Task Push(Page view, NavigationOptions options = NavigationOptions.Default)
        {
			await NavigateToPage(view, null, options);
        }


		private async Task NavigateToPage(Page page, object parameter, NavigationOptions options)
		{
			switch (options)
			{
				case NavigationOptions.NavigationRoot:
					// The old MainPage is disposed only after the new NavigationPage has replaced
					// it.
					var oldMainPage = Application.Current.MainPage;

					_isNavigating = true;
					page.Appearing += Page_Appearing;

					var mainPage = new NavigationPage(page);
					_navigation = mainPage.Navigation;
					Application.Current.MainPage = mainPage;

					DisposePage(oldMainPage);
					break;
				case NavigationOptions.RemoveCurrentFromNavigationStack:
					// This needs _navigation, which only NavigationRoot sets. Pushing before
					// removing makes the new page take the current one's place, so back skips the
					// current page. No Appearing handler is added, so the guard is clear at once.
					_isNavigating = false;
					var currentPage = _navigation.NavigationStack.LastOrDefault();
					await _navigation.PushAsync(page);
					if (currentPage != null)
					{
						_navigation.RemovePage(currentPage);
						DisposePage(currentPage);
					}
					break;
				case NavigationOptions.Default:
					_isNavigating = true;
					page.Appearing += Page_Appearing;
					await Application.Current.MainPage.Navigation.PushAsync(page);
					break;

				case NavigationOptions.DoNotNavigate:
					// This arms the guard without showing the page; Pop stays blocked until the
					// page is shown and appears.
					_isNavigating = true;
					page.Appearing += Page_Appearing;

					break;
				default:
					break;
			}
		}

		private async void Page_Appearing(object sender, EventArgs e)
		{
			((Page)sender).Appearing -= Page_Appearing;

			// Pop keeps refusing for 200 ms after the page appears; the handler unsubscribed
			// above, so it runs once for each push.
			await Task.Delay(200);

			_isNavigating = false;
		}

		public async Task PopTo<TViewModel>()
				where TViewModel : class
		{
			var currentPage = _navigation.NavigationStack[_navigation.NavigationStack.Count - 1];

			if (currentPage.BindingContext as TViewModel != null)
				return;

			// Example: with stack Root, A, B, C and target A, B is removed, A matches at index 1,
			// and Pop removes C. With target Root instead, B is removed, A is reached at index 1
			// without a match, and Pop leaves Root, A.
			for (int i = _navigation.NavigationStack.Count - 2; i >= 0; i--)
			{
				currentPage = _navigation.NavigationStack[i];

				if (currentPage.BindingContext as TViewModel != null)
				{
					// Pop may still decline under its guard or its 250 ms window, which leaves the
					// top page in place while the pages beneath it are already removed.
					await Pop();

					return;
				}

				if (i <= 1)
				{
					await Pop();

					return;
				}
				_navigation.RemovePage(currentPage);
				DisposePage(currentPage);

			}
		}

		public async Task PopToRoot()
		{
			await _navigation.PopToRootAsync();
		}

		private void InternalCleanStack(INavigation navigation, int max)
		{

			if (navigation.NavigationStack.Count > max)
			{

				while (navigation.NavigationStack.Count > max)
				{
					// Index 1 is the page just above the root, so the root and the newest pages
					// stay. The loop runs until at most max pages remain, then forces a garbage
					// collection.
					var page = navigation.NavigationStack[1];
					navigation.RemovePage(page);
					DisposePage(page);
					page = null;
				}

				GC.Collect();
			}
		}

		private void DisposePage(Page page)
		{
			if (page == null)
				return;

			var disposable = page as IDisposable;

			if (disposable == null)
				return;

			disposable.Dispose();
		}

		public async Task PopModal()
		{
			// Does nothing when no modal is open.
			if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
				await Application.Current.MainPage.Navigation.PopModalAsync();
		}


		public async Task<TViewModel> PushModal<TViewModel>()
				where TViewModel : ViewModelExtended, new()
		{
			var vf = DependencyService.Get<ViewFactory>();

			var view = vf.Get<Page, TViewModel>();

			await NavigateToPopup(view, null);

			return (TViewModel)view.BindingContext;
		}
		//Naviguer vers un pop-up (ViewModel en parametre)
		private bool _LeaveEn = true;
		public async Task PushModal(ViewModelExtended vm,bool RetourEn = true)
        {
			_LeaveEn = RetourEn;

            var pop = DependencyService.Get<ViewFactory>().Get<Page>(vm);
			await NavigateToPopup(pop,null);
			
		}


        //Naviguer vers un pop-up (Page en parametre)
        private async Task NavigateToPopup(Page page, object parameter)
		{
			// Modal pushes do not set _isNavigating.
			await Application.Current.MainPage.Navigation.PushModalAsync(page);
		}
	}
}
