// Stand-in for the Xamarin.Forms Android platform (not served): the activity that hosts a Forms app, and its screen:
// Appearing/Disappearing as pages become root, are pushed, popped and shown as modals; the top page laid out at the
// screen size; alerts and action sheets answered (accept / first button unless AndroidHost holds a queued answer).
// What the screen shows is printed one line each ("[screen] root: PatientsView", "[alert] …").
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// LoadApplication hands the application to Screen and posts its start to the main loop, where
    /// the real platform builds native renderers for it. Screen follows the main page, modal stack
    /// and navigation pages through their events. It lays the top page out at the screen size in
    /// density-independent units, raises Appearing and Disappearing when the page on screen
    /// changes, and disposes the renderers of popped pages. Attach first undoes the subscriptions
    /// of a previous application.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Screen.Attach(application);
            // Android's OnStart follows OnCreate.
            AndroidHost.Post(application.SendStart);
        }
    }

    static class Screen
    {
        static Application _app;
        static readonly object Subscriber = new object();
        static readonly HashSet<Page> Watched = new HashSet<Page>();
        static readonly List<Action> Unsubscribe = new List<Action>();

        internal static Page Shown { get; private set; }

        internal static void Attach(Application app)
        {
            foreach (var undo in Unsubscribe)
                undo();
            Unsubscribe.Clear();
            Watched.Clear();
            Shown = null;

            _app = app;
            PropertyChangedEventHandler mainPage = (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Refresh("root", null); };
            EventHandler<ModalPushedEventArgs> pushed = (s, e) => Refresh("modal", null);
            EventHandler<ModalPoppedEventArgs> popped = (s, e) => { Release(e.Modal); Refresh("pop modal", e.Modal); };
            app.PropertyChanged += mainPage;
            app.ModalPushed += pushed;
            app.ModalPopped += popped;
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, OnActionSheet);
            Unsubscribe.Add(() =>
            {
                app.PropertyChanged -= mainPage;
                app.ModalPushed -= pushed;
                app.ModalPopped -= popped;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            });
            Refresh("root", null);
        }

        /// <summary>Shows the top page (top modal, else the main page): lays it out, and when the page on screen
        /// changes, the old one disappears and the new one appears.</summary>
        static void Refresh(string kind, Page closed)
        {
            var top = _app.NavigationProxy.ModalStack.LastOrDefault() ?? _app.MainPage;
            if (top == null)
                return;
            if (!AndroidHost.IsMainThread)
                AndroidHost.Print($"[warn] {kind} off the main thread");
            Watch(top);
            Enable(top);
            top.Layout(new Rectangle(0, 0, AndroidHost.ScreenWidthPixels / AndroidHost.ScreenDensity, AndroidHost.ScreenHeightPixels / AndroidHost.ScreenDensity));
            var page = top;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            if (page == Shown)
                return;
            var old = Shown;
            Shown = page;
            AndroidHost.Print($"[screen] {kind}: {page.GetType().Name}" + (closed != null ? $" (closed {closed.GetType().Name})" : ""));
            old?.SendDisappearing();
            page.SendAppearing();
        }

        static void Watch(Page top)
        {
            if (!Watched.Add(top))
                return;
            EventHandler<ElementEventArgs> added = (s, e) => Enable(e.Element);
            top.DescendantAdded += added;
            Unsubscribe.Add(() => top.DescendantAdded -= added);
            if (top is NavigationPage nav)
            {
                EventHandler<NavigationEventArgs> pushed = (s, e) => Refresh("push", null);
                EventHandler<NavigationEventArgs> popped = (s, e) => { Release(e.Page); Refresh("pop", e.Page); };
                EventHandler<NavigationEventArgs> poppedToRoot = (s, e) =>
                {
                    foreach (var p in (e as PoppedToRootEventArgs)?.PoppedPages ?? Enumerable.Empty<Page>())
                        Release(p);
                    Refresh("pop to root", null);
                };
                EventHandler<NavigationRequestedEventArgs> removed = (s, e) => Release(e.Page);
                nav.Pushed += pushed;
                nav.Popped += popped;
                nav.PoppedToRoot += poppedToRoot;
                ((INavigationPageController)nav).RemovePageRequested += removed;
                Unsubscribe.Add(() =>
                {
                    nav.Pushed -= pushed;
                    nav.Popped -= popped;
                    nav.PoppedToRoot -= poppedToRoot;
                    ((INavigationPageController)nav).RemovePageRequested -= removed;
                });
            }
        }

        /// <summary>Elements on screen are "platform enabled" (measured, laid out, alerts shown) and get their renderers.</summary>
        internal static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                Platform.EnsureRenderer(visual);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
                Enable(child);
        }

        static void Release(Element element)
        {
            if (element is VisualElement visual)
                Platform.DisposeRenderer(visual);
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
                Release(child);
        }

        static void OnAlert(Page sender, AlertArguments args)
        {
            AndroidHost.Print($"[alert] {args.Title}: {args.Message} [{args.Accept}|{args.Cancel}]");
            AndroidHost.PostDelayed(() =>
            {
                var accept = args.Accept != null;
                if (AndroidHost.TryTakeAnswer(out var answer))
                    accept = answer is bool b ? b : (string)answer == args.Accept;
                AndroidHost.Print("[alert] answer: " + (accept ? args.Accept : args.Cancel));
                args.SetResult(accept);
            }, AndroidHost.UserDelay);
        }

        static void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            AndroidHost.Print($"[alert] {args.Title} [{string.Join("|", buttons)}] destruction: {args.Destruction} cancel: {args.Cancel}");
            AndroidHost.PostDelayed(() =>
            {
                var choice = buttons.FirstOrDefault() ?? args.Destruction ?? args.Cancel;
                if (AndroidHost.TryTakeAnswer(out var answer))
                    choice = answer is bool b ? (b ? choice : args.Cancel) : (string)answer;
                AndroidHost.Print("[alert] answer: " + choice);
                args.SetResult(choice);
            }, AndroidHost.UserDelay);
        }
    }
}
