/*
 * Collects a user name, password and auto-login flag and, when the login command runs, saves them
 * as a User, makes it the app's current logged-in user, then closes the modal page.
 */
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.Register
{
    public class RegisterViewModel : ViewModelExtended
    {
        private string _userName = "";
        public string UserName { get { return _userName; } set { Set(() => UserName, ref _userName, value); } }
        private string _password = "";
        public string Password { get { return _password; } set { Set(() => Password, ref _password, value);} }
        private bool _autoLogin;
		public bool AutoLogin { get { return _autoLogin; } set { Set(() => AutoLogin, ref _autoLogin, value); } }

		public Command LoginCmd { get; set; }

		public RegisterViewModel()
		{			
			LoginCmd = new Command(Login);
		}

		async void Login()
		{
		    // Either property can be set to null from outside, so both are reset to empty text
		    // before the User is built.
		    if (Password == null) Password = "";
		    if (UserName == null) UserName = "";
		    User u = new User()  { UserName = UserName, Password = Password, AutoLogin = AutoLogin };
		   
            await DependencyService.Get<StorageService>().SaveObject(u, StorageNameConst.User);

			App.CurrentContext.CurrentUser = u;
			App.CurrentContext.CurrentUser.Logged = true;
			
			// The modal closes only after the save and the current-user update have finished.
			await DependencyService.Get<NavigationService>().PopModal();
		}
	}
}
