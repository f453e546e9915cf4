/*
 * View model for one posture measurement screen. It loads the measure's first capture, replays
 * that capture's pressure-board frames on a timer, and shows per-foot figures for the current
 * frame; it also handles the measure's photo, note, printing and deletion. At construction it
 * loads captures from storage when they are absent, then takes PhotoFile from the first capture.
 * Changing PhotoFile saves the measure through PatientService. Each command turns its own
 * CanExecute flag off while its action runs and back on afterwards. Messenger handlers are
 * registered on appearing, or at construction when asked, and removed on disappearing; opening the
 * camera adds a one-shot handler for the popup's photo message.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.ModalPhoto;
using Teltenix.Moss.UI.ModalPhotoViewer;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.MeasurePosturo
{
    public class AnalysePosturoViewModel : ViewModelExtended
    {
        #region fields

        /// <summary>
        /// Period of the playback timer: 50 ms gives about 20 frame steps per second.
        /// </summary>
        private const int RefreshInMs = 50;
        private int _currentPosition;
        private bool _isCameraVisible;
        private Measure _measure;
        private string _photoFile;
        private bool _runTimer;
        /// <summary>
        /// Public flag; in this class it is only cleared, after a print that a message triggered.
        /// </summary>
        public bool PrintAsked = false;

        #endregion fields

        #region commands

        public Command PrintCmd { get; set; }
        public Command StartPauseCmd { get; set; }
        public Command StopCmd { get; set; }
        public Command OpenCameraCmd { get; set; }
        public Command OpenPhotoCmd { get; set; }
        public Command DeleteCmd { get; set; }
        public Command DelPhotoCmd { get; set; }

        private bool _takePhotoEn;

        /// <summary>
        /// Raises no change notification, so bindings see only the value set before they first read
        /// it, normally the constructor's _photoTakeEn.
        /// </summary>
        public bool TakePhotoEn
        {
            get { return _takePhotoEn; }
            set { _takePhotoEn = value; }
        }

        #endregion commands

        #region constructors

        /// <summary>
        /// One enable flag per command. ReadInitiateNewCommand reads them as CanExecute and
        /// WriteInitiateNewCommand writes them. All start true, so every command is enabled at
        /// first.
        /// </summary>
        private bool canDoCommandPrint = true;
        private bool canDoCommandStartPause = true;
        private bool canDoCommandStop = true;
        private bool canDoCommandOpencamera = true;
        private bool canDoCommandDelete = true;
        private bool canDoCommandOpenPhoto = true;
        private bool canDoCommandDelPhoto = true;

        /// <summary>
        /// measure must be non-null, because its Captures are read at once. Passing true for
        /// _avecmessagereceiver starts listening for messages right away instead of waiting for
        /// OnAppearing.
        /// </summary>
        public AnalysePosturoViewModel(Measure measure, bool _avecmessagereceiver = false, bool _photoTakeEn = true)
        {
            TakePhotoEn = _photoTakeEn;
            if (_avecmessagereceiver)
                ActiverMessagereceiver(true);

            _measure = measure;

            // The CanExecute lambdas name the command properties. Those properties are assigned
            // before any lambda runs, so each lookup finds its own command.
            PrintCmd = new Command(async () => await Print(), () => ReadInitiateNewCommand(PrintCmd));
            StartPauseCmd = new Command(async () => await StartPause(), () => ReadInitiateNewCommand(StartPauseCmd));
            StopCmd = new Command(async () => await Stop(), () => ReadInitiateNewCommand(StopCmd));
            OpenCameraCmd = new Command(async () => await OpenCamera(), () => ReadInitiateNewCommand(OpenCameraCmd));
            DeleteCmd = new Command(async () => await Delete(), () => ReadInitiateNewCommand(DeleteCmd));
            OpenPhotoCmd = new Command(async () => await OpenPhoto(), () => ReadInitiateNewCommand(OpenPhotoCmd));
            DelPhotoCmd = new Command(async () => await DelPhoto(), () => ReadInitiateNewCommand(DelPhotoCmd));
            // Missing captures are loaded asynchronously and IsLoaded is set when loading
            // finishes. Otherwise the photo comes from the first capture at once, which requires
            // at least one capture.
            if (_measure.Captures == null)
            {
                LoadCaptures();
            }
            else
            {
                PhotoFile = _measure.Captures[0].MediaFilename;
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Finds the command's flag by comparing it with each command property in turn; a command
        /// that matches none returns true.
        /// </summary>
        bool ReadInitiateNewCommand(Command lacommand)
        {
            bool nouvelleaction = true;
            if (lacommand.Equals(PrintCmd))
            {
                nouvelleaction = canDoCommandPrint;
            }
            if (lacommand.Equals(StartPauseCmd))
            {
                nouvelleaction = canDoCommandStartPause;
            }
            if (lacommand.Equals(StopCmd))
            {
                nouvelleaction = canDoCommandStop;
            }
            if (lacommand.Equals(OpenCameraCmd))
            {
                nouvelleaction = canDoCommandOpencamera;
            }
            if (lacommand.Equals(DeleteCmd))
            {
                nouvelleaction = canDoCommandDelete;
            }
            if (lacommand.Equals(OpenPhotoCmd))
            {
                nouvelleaction = canDoCommandOpenPhoto;
            }
            if (lacommand.Equals(DelPhotoCmd))
            {
                nouvelleaction = canDoCommandDelPhoto;
            }
            return nouvelleaction;
        }
        /// <summary>
        /// After storing the flag, ChangeCanExecute makes bound controls query
        /// ReadInitiateNewCommand again, so they are disabled or re-enabled immediately.
        /// </summary>
        void WriteInitiateNewCommand(bool value, Command lacommand)
        {
            if (lacommand.Equals(PrintCmd))
            {
                canDoCommandPrint = value;
            }
            if (lacommand.Equals(StartPauseCmd))
            {
                canDoCommandStartPause = value;
            }
            if (lacommand.Equals(StopCmd))
            {
                canDoCommandStop = value;
            }
            if (lacommand.Equals(OpenCameraCmd))
            {
                canDoCommandOpencamera = value;
            }
            if (lacommand.Equals(DeleteCmd))
            {
                canDoCommandDelete = value;
            }
            if (lacommand.Equals(OpenPhotoCmd))
            {
                canDoCommandOpenPhoto = value;
            }
            if (lacommand.Equals(DelPhotoCmd))
            {
                canDoCommandDelPhoto = value;
            }
            lacommand.ChangeCanExecute();
        }
        #endregion constructors

        /// <summary>
        /// Only the flip of this value matters: callers toggle it and raise the change themselves,
        /// because the setter raises nothing.
        /// </summary>
        private bool _refreshAction;
        public bool RefreshAction
        {
            get { return _refreshAction; }
            set { _refreshAction = value; }
        }

        #region Methods

        /// <summary>
        /// Without camera permission nothing opens and the command is simply re-enabled. The
        /// one-shot photo handler is registered before the modal is pushed, so a photo sent from
        /// the popup is not missed.
        /// </summary>
        private async Task OpenCamera()
        {
            WriteInitiateNewCommand(false, OpenCameraCmd);
            if (DependencyService.Get<IPermissionService>().Camerapermission())
            {
                Messenger.Default.Register<SendPhotoMsgFromPopup>(this, SendPhotoMsgReceived);
                ModalPhotoViewModel photoViewModel = new ModalPhotoViewModel(this.Measure.Id);
                NavigationService navigationService = DependencyService.Get<NavigationService>();

                await navigationService.PushModal(photoViewModel, true);
            }
            WriteInitiateNewCommand(true, OpenCameraCmd);
        }

        /// <summary>
        /// Setting PhotoFile to null goes through its setter, which saves the measure again if the
        /// first capture still names a file.
        /// </summary>
        private async Task DelPhoto()
        {
            WriteInitiateNewCommand(false, DelPhotoCmd);
            await DependencyService.Get<PatientService>().DeletePhotoOfMeasure(Patient.Id, Measure);
            PhotoFile = null;
            RefreshAction = !RefreshAction;
            RaisePropertyChanged(() => RefreshAction);
            RaisePropertyChanged(() => HasNoPhoto);
            WriteInitiateNewCommand(true, DelPhotoCmd);
        }
        /// <summary>
        /// Unregisters itself first, so it handles only one popup message. The photo is applied
        /// only when the message's measure id matches. The refresh signal is raised after a 500 ms
        /// pause even when the ids differ.
        /// </summary>
        private async void SendPhotoMsgReceived(SendPhotoMsgFromPopup obj)
        {

            Messenger.Default.Unregister<SendPhotoMsgFromPopup>(this, SendPhotoMsgReceived);


            if (this.Measure.Id == obj.IdMeasure)
            {
                PhotoFile = obj.Filename;
            }
            await Task.Delay(500);
            RefreshAction = !RefreshAction;
            RaisePropertyChanged(() => RefreshAction);
            RaisePropertyChanged(() => HasNoPhoto);
        }




        /// <summary>
        /// The command stays disabled until PushModal completes.
        /// </summary>
        private async Task OpenPhoto()
        {
            WriteInitiateNewCommand(false, OpenPhotoCmd);
            var photoViewerVM = new ModalPhotoViewerViewModel(PhotoFile);

            await DependencyService.Get<NavigationService>().PushModal(photoViewerVM, true);
            WriteInitiateNewCommand(true, OpenPhotoCmd);
        }

        #endregion Methods

        #region properties

        /// <summary>
        /// Builds a new BoardBytesSource on every read, over the first capture's frames and
        /// starting at position 0. It returns null when the measure or captures are missing, the
        /// list is empty, or the first capture has no frames. Every per-foot property reads it
        /// again.
        /// </summary>
        public BoardBytesSource BoardSource
        {
            get
            {
                if (_measure != null && _measure.Captures != null && _measure.Captures.Count > 0 &&
                    _measure.Captures[0].Frames != null)
                    return new BoardBytesSource()
                    {
                        Frames = _measure?.Captures[0].Frames,
                        CurrentPosition = 0
                    };

                return null;
            }
        }

        /// <summary>
        /// Index of the frame being shown; UpdatePosition advances it and Stop resets it to 0.
        /// </summary>
        public int CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                // Per-foot figures are recomputed only when the position actually changes.
                if (Set(() => CurrentPosition, ref _currentPosition, value))
                {
                    RaisePropertyChanged(() => RatioLeft);
                    RaisePropertyChanged(() => RatioRight);

                    RaisePropertyChanged(() => SurfaceLeft);
                    RaisePropertyChanged(() => AverageLeft);
                    RaisePropertyChanged(() => MaxLeft);

                    RaisePropertyChanged(() => SurfaceRight);
                    RaisePropertyChanged(() => AverageRight);
                    RaisePropertyChanged(() => MaxRight);
                }
            }
        }

        /// <summary>
        /// Formats as day, abbreviated month and 24-hour time, for example "03 Mar 14:05" under an
        /// English culture; the month name follows the current culture.
        /// </summary>
        public string DateAndType =>
            Traduction.Traduire("posturbutton") + " - " + Measure.Date.ToString("dd MMM HH:mm");

        public bool HasNoPhoto => string.IsNullOrEmpty(PhotoFile);

        /// <summary>
        /// Shows the pause icon while playback runs and the play icon otherwise; the RunTimer
        /// setter raises this change.
        /// </summary>
        public ImageSource ImagePlayPause => ImageSource.FromFile(RunTimer ? "pause_black" : "play_black");

        public bool IsCameraVisible
        {
            get { return _isCameraVisible; }
            set { Set(() => IsCameraVisible, ref _isCameraVisible, value); }
        }

        public Measure Measure
        {
            get { return _measure; }
            set { _measure = value; }
        }

        /// <summary>
        /// The note is written into the measure immediately; saving is left to NoteWithDelay.
        /// </summary>
        public string Note
        {
            get { return Measure.Note; }
            set
            {
                Measure.Note = value;

                NoteWithDelay();
            }
        }

        /// <summary>
        /// Taken from the app-wide current context, not from the measure; save and delete calls use
        /// this patient's Id.
        /// </summary>
        public Patient Patient => App.CurrentContext.CurrentPatient;

        /// <summary>
        /// UpdateMeasure runs only on a real change, and its task is not awaited, so the setter
        /// returns before the save ends. HasNoPhoto is raised on every assignment.
        /// </summary>
        public string PhotoFile
        {
            get { return _photoFile; }
            set
            {
                if (Set(() => PhotoFile, ref _photoFile, value))
                    UpdateMeasure();
                RaisePropertyChanged(() => HasNoPhoto);
            }
        }

        /// <summary>
        /// Each per-foot figure reads the frame at CurrentPosition. It shows "-" when there are no
        /// frames or the position is past the end: with 10 frames, position 10 gives "-".
        /// </summary>
        public string SurfaceLeft =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].SurfaceLeft.ToString()
                : "-";

        public string MaxLeft =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].MaxLpress.ToString()
                : "-";

        public string AverageLeft =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].AverageLeft.ToString()
                : "-";

        public string RatioLeft =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].RatioWeightLeft.ToString()
                : "-";

        public string RatioRight =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].RatioWeightRight.ToString()
                : "-";

        public string SurfaceRight =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].SurfaceRight.ToString()
                : "-";

        public string MaxRight =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].MaxRpress.ToString()
                : "-";

        public string AverageRight =>
            BoardSource?.Frames != null && BoardSource.Frames.Count > CurrentPosition
                ? BoardSource.Frames[CurrentPosition].AverageRight.ToString()
                : "-";

        /// <summary>
        /// Setting false stops playback: UpdatePosition returns RunTimer, so the timer ends at its
        /// next tick.
        /// </summary>
        public bool RunTimer
        {
            get { return _runTimer; }
            set
            {
                Set(ref _runTimer, value);
                RaisePropertyChanged(() => ImagePlayPause);
            }
        }

        #endregion properties

        /// <summary>
        /// Reads the list stored under the measure id as key and the Captures storage name, then
        /// notifies BoardSource and Measure so the frame display updates. The first capture must
        /// exist. Its file name then goes into PhotoFile, but UpdateMeasure sees an equal value and
        /// returns without saving.
        /// </summary>
        private async void LoadCaptures()
        {
            _measure.Captures =
                await DependencyService.Get<StorageService>()
                    .LoadObject<List<Capture>>(_measure.Id.ToString(), StorageNameConst.Captures);

            RaisePropertyChanged(() => BoardSource);
            RaisePropertyChanged(() => Measure);
            PhotoFile = _measure.Captures[0].MediaFilename;
            IsLoaded = true;
        }

        /// <summary>
        /// Debounce: keeps the note, waits 800 ms, and saves only if the note has not changed.
        /// Typing "a" then "ab" quickly starts two waits; the first finds "ab", not "a", and skips,
        /// and the second saves "ab".
        /// </summary>
        private async void NoteWithDelay()
        {
            var before = Measure.Note;
            await Task.Delay(800);
            if (before == Measure.Note)
                await DependencyService.Get<PatientService>().UpdateMeasure(Patient.Id, _measure);
        }

        #region private methods

        /// <summary>
        /// IsLoaded is set on the main thread, false while the job runs and true afterwards. The
        /// white board picture is computed and saved first, because BoardFilename prefers
        /// WhitePictureOne over the capture's board file. The figures printed are those of the
        /// current frame at the time of printing.
        /// </summary>
        private async Task Print()
        {
            WriteInitiateNewCommand(false, PrintCmd);
            Device.BeginInvokeOnMainThread(() => IsLoaded = false);

            await
                ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(Patient.Id,Measure);
            var template = ResourceHelper.GetStringFromResourceStream("Teltenix.Moss.PrintTemplates.MeasurePosturoTemplate.html");

            var dic = new Dictionary<string, string>
            {
                {"fullname", Patient.FullName},
                {"informations", Patient.GetInfo()},

                {"type", Traduction.Traduire("posturbutton") },
                {"Date", Measure.Date.ToString("dd MMM yyyy")},

                {"SurfaceLeft", "S : " + SurfaceLeft + " cm²"},
                {"MaxLeft", "P.Max : " + MaxLeft + " g/cm²"},
                {"AverageLeft", "P.Moy : " + AverageLeft + " g/cm²"},

                {"SurfaceRight", "S : " + SurfaceRight + " cm²"},
                {"MaxRight", "P.Max : " + MaxRight + " g/cm²"},
                {"AverageRight", "P.Moy : " + AverageRight + " g/cm²"},

                {"note", Note},
                {"PhotoFilename", string.IsNullOrEmpty(Measure.Captures[0].MediaFilename)  ? "" : "<img src='file://" + Measure.Captures[0].MediaFilename + "'  width='90' height='140' />"},
                {"BoardFilename", "file://" + (Measure.WhitePictureOne ?? Measure.Captures[0].BoardFilename)},

                {"RatioWeightRight", RatioRight+"%"},
                {"RatioWeightLeft", RatioLeft+"%"},
                {"PiedG", Traduction.Traduire("piedg") },
                {"PiedD", Traduction.Traduire("piedd") }
            };

            // Replaces the template's placeholders with the dictionary values, keyed by the names
            // above.
            template = HtmlHelper.ToGenerateString(template, dic);
            var htmlWebViewSource = new HtmlWebViewSource()
            {
                Html = template
            };

            var webview = new WebView()
            {
                Source = htmlWebViewSource
            };
            // The WebView is built in code and passed to the platform print service without being
            // placed on a page.
            DependencyService.Get<IPrintService>().Print(webview);

            Device.BeginInvokeOnMainThread(() => IsLoaded = true);
            WriteInitiateNewCommand(true, PrintCmd);
        }

        /// <summary>
        /// The check compares this measure with the app's current measure, then takes the message's
        /// file name as it is.
        /// </summary>
        private void ReceivePhoto(SendPhotoMsg arg)
        {
            if (Measure.Id == App.CurrentContext.CurrentMeasure.Id)
                PhotoFile = arg.Filename;
        }

        /// <summary>
        /// Toggles playback: pauses if running, otherwise starts the timer.
        /// </summary>
        private async Task StartPause()
        {
            WriteInitiateNewCommand(false, StartPauseCmd);
            if (RunTimer)
                RunTimer = false;
            else
                StartTimer();
            WriteInitiateNewCommand(true, StartPauseCmd);
        }

        /// <summary>
        /// The guard prevents a second timer when one is already running. Device.StartTimer repeats
        /// UpdatePosition every RefreshInMs for as long as it returns true.
        /// </summary>
        private void StartTimer()
        {
            if (!RunTimer)
            {
                RunTimer = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(RefreshInMs), UpdatePosition);
            }
        }

        /// <summary>
        /// Halts playback and rewinds to the first frame; the running timer ends at its next tick.
        /// </summary>
        private async Task Stop()
        {
            WriteInitiateNewCommand(false, StopCmd);
            RunTimer = false;
            CurrentPosition = 0;
            WriteInitiateNewCommand(true, StopCmd);
        }

        /// <summary>
        /// Hides the camera, then skips saving when the first capture already holds this file name;
        /// otherwise it stores the name there and saves the measure.
        /// </summary>
        private async Task UpdateMeasure()
        {
            IsCameraVisible = false;

            if (_measure.Captures[0].MediaFilename == PhotoFile)
                return;

            _measure.Captures[0].MediaFilename = PhotoFile;
            await DependencyService.Get<PatientService>().UpdateMeasure(Patient.Id, _measure);
        }

        /// <summary>
        /// Moves one frame per tick and wraps: with 5 frames the position runs 0 to 4, then back to
        /// 0. When BoardSource is null the bound is 0, so the position resets to 0. When Frames is
        /// null the position stays put, but the timer keeps running while RunTimer is true.
        /// </summary>
        private bool UpdatePosition()
        {
            if (RunTimer)
            {
                if (BoardSource?.Frames != null)
                {
                    if (CurrentPosition < (BoardSource?.Frames.Count - 1 ?? 0))
                        CurrentPosition++;
                    else
                    {
                        CurrentPosition = 0;
                    }
                }
            }
            return RunTimer;
        }

        #endregion private methods

        #region Override

        /// <summary>
        /// Keeps handlers from being registered twice when both the constructor and OnAppearing
        /// turn listening on.
        /// </summary>
        bool messagereceiverActif;
        /// <summary>Sert à activer l'écoute message recue.</summary>
        public void ActiverMessagereceiver(bool actif)
        {
            if (actif)
            {
                if (!messagereceiverActif)
                {
                    Messenger.Default.Register<string>(this, ReceivedMsg);
                    Messenger.Default.Register<SendPhotoMsg>(this, ReceivePhoto);
                    messagereceiverActif = true;
                }
            }
            else
            {
                // Disabling also stops playback and removes both handlers.
                RunTimer = false;
                Messenger.Default.Unregister<string>(this, ReceivedMsg);
                Messenger.Default.Unregister<SendPhotoMsg>(this, ReceivePhoto);
                messagereceiverActif = false;
            }
        }

        /// <summary>
        /// Leaving the page stops playback and listening; returning resumes listening only, not
        /// playback.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            ActiverMessagereceiver(false);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            ActiverMessagereceiver(true);
        }

        /// <summary>
        /// Any string message removes the SendPhotoMsg handler, keeping only this one, and resets
        /// PhotoFile from the first capture; the null-conditional covers only null Captures. Delete
        /// or print then runs only if this measure is the app's current one, and neither is
        /// awaited.
        /// </summary>
        private void ReceivedMsg(string msg)
        {

            Messenger.Default.Unregister<SendPhotoMsg>(this, ReceivePhoto);
            PhotoFile = _measure.Captures?[0].MediaFilename;
            if (GenericMsg.DeleteMeasure == msg && App.CurrentContext.CurrentMeasure.Id == Measure.Id)
            {
                Delete();
                return;
            }

            if (GenericMsg.PrintMeasure == msg && App.CurrentContext.CurrentMeasure.Id == Measure.Id)
            {
                Print();
                PrintAsked = false;
            }

        }

        /// <summary>
        /// After deleting through PatientService, sends MeasureChanged through MessagingCenter with
        /// this view model as sender, so other views can refresh.
        /// </summary>
        private async Task Delete()
        {
            WriteInitiateNewCommand(false, DeleteCmd);
            await DependencyService.Get<PatientService>().DeleteMeasure(Patient.Id, Measure);
            MessagingCenter.Instance.Send<ViewModelExtended>(this, GenericMsg.MeasureChanged);

            WriteInitiateNewCommand(true, DeleteCmd);
        }
        #endregion Override
    }
}
