/*
 * Starts the app and wires it up. The constructor loads the XAML and then calls Run, which pairs
 * each view model with its view in the ViewFactory and pushes the patient list as the navigation
 * root. OnStart subscribes to device connectivity changes and broadcasts each change to the rest
 * of the app as a ConnectivityMsg on the MvvmLight default Messenger. A static flag, checked under
 * a lock, makes sure the view pairs are registered only once per process, even if App is
 * constructed again.
 */
using CarouselView.FormsPlugin.Abstractions;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.MeasureCarousel;
using Teltenix.Moss.UI.MeasureDynamic;
using Teltenix.Moss.UI.MeasurePosturo;
using Teltenix.Moss.UI.MeasureStatic;
using Teltenix.Moss.UI.ModalPhoto;
using Teltenix.Moss.UI.ModalPhotoViewer;
using Teltenix.Moss.UI.ModalVideoViewer;
using Teltenix.Moss.UI.Parameters;
using Teltenix.Moss.UI.PatientDetail;
using Teltenix.Moss.UI.Patients;
using Teltenix.Moss.UI.Register;
using Teltenix.Moss.UI.Sync;
using Teltenix.Moss.UI.SplashScreen;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;

namespace Teltenix.Moss
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so it stays set across App instances; set to true on the first RegisterViews
        /// call.
        /// </summary>
        private static bool _once = false;
        /// <summary>
        /// Lock object guarding _once, so two concurrent RegisterViews calls cannot both register.
        /// </summary>
        private static object _syncRoot = new Object();

        /// <summary>
        /// These display values start at 0 until some other code assigns them.
        /// </summary>
        public static double DisplayScreenWidth = 0;
        public static double DisplayScreenHeight = 0;
        public static double DisplayScaleFactor = 0;
        public static Context CurrentContext = new Context();

        private event ConnectivityChangedEventHandler ConnectivityChanged;
        public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);
        public class ConnectivityChangedEventArgs : EventArgs
        {
            public bool IsConnected { get; set; }
        }

        public App()
        {
            InitializeComponent();

            Run();
        }

        /// <summary>
        /// The constructor cannot await, so startup runs here. Views are registered first so the
        /// pairs are already in the factory when the first Push runs.
        /// </summary>
        private async void Run()
        {
            RegisterViews();

            await DependencyService.Get<NavigationService>()
                .Push<PatientsViewModel>(NavigationOptions.NavigationRoot);
        }

        protected override void OnStart()
        {
            // Subscribes on start rather than in the constructor. Each call adds another handler.
            SubscribeConnectivity();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        private void SubscribeConnectivity()
        {
            // The handler ignores args and creates the message with no arguments.
            CrossConnectivity.Current.ConnectivityChanged += async (sender, args) =>
            {
                Messenger.Default.Send(new ConnectivityMsg());
            };
        }

        private void RegisterViews()
        {
            // A second call finds _once already true and returns without registering anything
            // twice.
            lock (_syncRoot)
            {
                if (_once)
                {
                    return;
                }

                _once = true;

                var f = DependencyService.Get<ViewFactory>();

                f.Register<SplashScreenViewModel, SplashScreenView>();
                f.Register<RegisterViewModel, RegisterView>();
                f.Register<LoginViewModel, LoginView>();

                f.Register<MeasureDynamicViewModel, MeasureDynamicView>();
                f.Register<MeasurePosturoViewModel, MeasurePosturoView>();
                f.Register<MeasureStaticViewModel, MeasureStaticView>();
                f.Register<MeasureCarouselViewModel, MeasureCarouselView>();

                f.Register<PatientsViewModel, PatientsView>();
                f.Register<PatientDetailViewModel, PatientDetailView>();
                f.Register<SyncScanViewModel, SyncScanView>();
                f.Register<ModalPhotoViewModel, ModalPhotoView>();
                f.Register<ModalPhotoViewerViewModel, ModalPhotoViewerView>();
                f.Register<ParametersViewModel, ParametersView>();
                f.Register<SettingDynamicViewModel, SettingDynamicView>();
                f.Register<SettingPosturoViewModel, SettingPosturoView>();
                f.Register<ModalVideoViewerViewModel, ModalVideoViewerView>();
            }
        }
    }
}
