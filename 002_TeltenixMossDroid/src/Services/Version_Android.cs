using Teltenix.Moss.Services;


[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.Version_Android))]
namespace Teltenix.Moss.Droid.Services
{
	 public class Version_Android : IAppVersion
	{
		// Recupere la version de l'appliucation (version affichee sur la page google store, par exemple 1.0.0.1)
		public string GetVersion()
	  	{
			var context = Android.App.Application.Context;

			// Reads the package info on every call; nothing is cached.
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
		}

		// Recupere le build de l'appliucation (version non affichee sur la page google store => 9 ou 10, par exemple 1.1.0.9)
		public int GetBuild()
		{
			var context = Android.App.Application.Context;

			// The integer build number, separate from the displayed VersionName.
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
		}




	}
}
