// Stand-in for Android.Views, Android.Webkit and Android.Print (Mono.Android, not served): views as plain objects,
// a WebView that keeps the HTML loaded into it, and a print service that spools jobs into MOSS_PRINT_DIR.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }

    public class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public virtual void AddView(View child) => _children.Add(child);

        public virtual void RemoveView(View child) => _children.Remove(child);

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context) { }

        /// <summary>The HTML as it was last loaded.</summary>
        public string Html { get; private set; }
        public string BaseUrl { get; private set; }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            BaseUrl = baseUrl;
            Html = data;
        }

        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) =>
            new Android.Print.PrintDocumentAdapter(documentName, Html);

        public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter() =>
            new Android.Print.PrintDocumentAdapter(null, Html);
    }
}

namespace Android.Print
{
    /// <summary>The document a WebView prints: its HTML at the time the adapter was made.</summary>
    public class PrintDocumentAdapter
    {
        internal PrintDocumentAdapter(string documentName, string html)
        {
            DocumentName = documentName;
            Html = html;
        }

        internal string DocumentName { get; }
        internal string Html { get; }
    }

    public class PrintAttributes
    {
        public class Builder
        {
            public PrintAttributes Build() => new PrintAttributes();
        }
    }

    public class PrintJob
    {
    }

    public class PrintManager
    {
        /// <summary>The print dialog, answered at once: the job goes to the printer when the device is on the printer's
        /// network (MOSS_PRINTER_SSID), else to "Save as PDF"; either way it is spooled as files in MOSS_PRINT_DIR.</summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            AndroidHost.Spool(printJobName, documentAdapter.Html);
            return new PrintJob();
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            AndroidHost.CheckPermission(permission);
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the permission dialog; the answer comes later through the activity's OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            AndroidHost.RequestPermissions(activity, permissions, requestCode);
    }
}
