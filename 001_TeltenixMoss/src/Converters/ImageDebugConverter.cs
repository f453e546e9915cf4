/*
 * Turns a bound path string into an ImageSource for the file of the same name in the app's local
 * storage folder, ignoring the directory part.
 */
using PCLStorage;
using System;
using System.IO;
using System.Globalization;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;

namespace Teltenix.Moss.Converters
{
    public class ImageDebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Splits at the last slash; only the part after it is used for the lookup.
            int Index = value.ToString().LastIndexOf("/");
            var monReperoire = value.ToString().Substring(0, Index);
            var monFichier = value.ToString().Substring(Index + 1);

           
            IFolder folder = FileSystem.Current.LocalStorage;


            ExistenceCheckResult result = folder.CheckExistsAsync(monFichier).Result;
            // .Result blocks the binding call until the file lookup finishes.
            IFile file = folder.GetFileAsync(monFichier).Result;
            ImageSource source = ImageSource.FromFile(file.Path);
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }


}
