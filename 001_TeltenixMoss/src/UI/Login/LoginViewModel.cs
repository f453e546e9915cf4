/*
 * Backs the login screen. Its command checks the entered name and password against the User stored
 * locally and saves a changed AutoLogin choice. It then makes that user the app's logged-in
 * current user and closes the modal; on a mismatch it shows a translated alert instead.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.Login
{
	public class LoginViewModel : ViewModelExtended
	{
		private string _userName;
		private string _password;
		private bool _autoLogin;

		public string UserName
		{
			get { return _userName; }
			set
			{
				// A null is stored as an empty string, so the getter returns null only before the
				// first assignment. Unlike AutoLogin, no change notification is raised.
				if (value == null)
					_userName = "";
				else
					_userName = value;
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (value == null)
					_password = "";
				else
					_password = value;
			}
		}

		public bool AutoLogin
		{
			get { return _autoLogin; }
			set { Set(() => AutoLogin, ref _autoLogin, value); }
		}

		public Command LoginCmd { get; set; }

		public LoginViewModel()
		{
            LoginCmd = new Command(Login);
		}


        private async void Login()
        {
            // These checks send a never-set field through its setter, which turns it into an empty
            // string.
            if (Password == null)
                Password = "";

            if (UserName == null)
                UserName = "";
            
            var u = await DependencyService.Get<StorageService>().LoadObject<User>(StorageNameConst.User);


            // Both fields must match the stored values exactly, with case counting; with no stored
            // user nothing matches.
            if (u != null && u.UserName == UserName && u.Password == Password)
            {
                // The stored record is rewritten only when the AutoLogin choice differs from the
                // saved one.
                if(u.AutoLogin != AutoLogin)
                {
                    u.AutoLogin = AutoLogin;
                    await DependencyService.Get<StorageService>().SaveObject<User>(u,StorageNameConst.User);
                }

                u.Logged = true;

                App.CurrentContext.CurrentUser = u;
                App.CurrentContext.CurrentUser.Logged = true;

                // This closes the top modal and does nothing when no modal is open.
                await DependencyService.Get<NavigationService>().PopModal();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Traduction.Traduire("idtitle"), Traduction.Traduire("idpswdwrong"), Traduction.Traduire("ok"));

            }
        }
    }
}
