// Stand-in for the Xamarin.Forms Android platform (not served): renderers. A renderer is an Android ViewGroup whose
// first child is the native view; those registered with [assembly: ExportRenderer] are made for their elements.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

[assembly: ExportRenderer(typeof(WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Renderers are kept per element in a weak table. CreateRenderer picks the handler registered
    /// for the element's type, else a DefaultRenderer holding a plain view, then enables the
    /// element and binds it with SetElement. DisposeRenderer unbinds the renderer when its page is
    /// released. SetElement moves the property-changed subscription from the old element to the new
    /// one before OnElementChanged runs.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AViewGroup ViewGroup { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AViewGroup ViewGroup => this;

        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                SetElement(null);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    /// <summary>For elements without a renderer of their own: a plain native view.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
            AddView(new AView(context));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            // Only HTML sources load here; a URL source, which the real renderer loads by address,
            // leaves the view as it was.
            if (Element.Source is HtmlWebViewSource html)
                Control.LoadDataWithBaseURL(html.BaseUrl ?? "file:///android_asset/", html.Html, "text/html", "UTF-8", null);
        }
    }

    /// <summary>
    /// Makes renderers, and shows the app's pages (see Screen). Test seam: CurrentPage is the page on screen.
    /// </summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The page on screen: the top modal, or the current page of the main page's navigation.</summary>
        public static Page CurrentPage => Screen.Shown;

        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, Forms.Context)
                ?? new DefaultRenderer(Forms.Context);
            Renderers.AddOrUpdate(element, renderer);
            Screen.Enable(element);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Elements on screen get a renderer when one is registered for their type.</summary>
        internal static void EnsureRenderer(VisualElement element)
        {
            if (!Renderers.TryGetValue(element, out _) && Registrar.Registered.GetHandlerTypeForObject(element) != null)
                CreateRenderer(element);
        }

        internal static void DisposeRenderer(VisualElement element)
        {
            if (Renderers.TryGetValue(element, out var renderer))
            {
                Renderers.Remove(element);
                renderer.Dispose();
            }
        }
    }
}
