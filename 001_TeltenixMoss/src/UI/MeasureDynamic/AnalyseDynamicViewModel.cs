/*
 * Plays back a recorded dynamic pressure measurement. It has two captures of frames: index 0 is
 * the left foot and index 1 is the right. A single CurrentPosition indexes the frames of both
 * captures, and changing it refreshes the per-foot statistic strings the view binds to.
 * Device.StartTimer calls UpdatePosition every 50 ms and moves playback forward, wrapping back to
 * the first frame after the last one. If the captures are not loaded yet, they are read from
 * storage first and playback then starts on its own. Note edits are saved after a quiet period,
 * photo changes are written into the first capture, and print or delete requests arriving through
 * the MVVM Light string messenger are acted on only while the view is registered.
 */
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.ModalVideoViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace Teltenix.Moss.UI.MeasureDynamic
{
    public class AnalyseDynamicViewModel : ViewModelExtended
    {
        /// <summary>
        /// Timer tick interval; UpdatePosition adds this to currentSum on every tick.
        /// </summary>
        private const int RefreshInMs = 50;
        /// <summary>
        /// How long a note must stay unchanged before NoteWithDelay saves it.
        /// </summary>
        private const int ThrottlePeriod = 800;
        /// <summary>
        /// currentSum must reach this before frames start advancing. Starting from 0, as after a
        /// wraparound, that takes 1000 / 50 = 20 ticks, so playback holds on the first frame for
        /// about a second.
        /// </summary>
        private const int StartDrawFrameAt = 1000;

        /// <summary>
        /// Milliseconds of timer ticks added up; it is reset to 0 only when playback wraps, which
        /// produces the pause on the first frame.
        /// </summary>
        private int currentSum;
        public bool PrintAsked;

        private int _currentPosition;
        private bool _runTimer;
        private Measure _measure;
        private bool _isCameraVisible;
        private bool _showLeftFoot;
        private bool _showRightFoot;
        private string _photoFile;
        /// <summary>
        /// Stops the messenger handler from being registered twice.
        /// </summary>
        private bool messagereceiverActif;

        public int CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
            set
            {
                // Set returns true only on a real change, so the statistics are re-raised only
                // when the shown frame actually moves.
                if (Set(() => CurrentPosition, ref _currentPosition, value))
                {
                    RaisePropertyChanged(() => SurfaceLeft);
                    RaisePropertyChanged(() => AverageLeft);
                    RaisePropertyChanged(() => MaxLeft);
                    RaisePropertyChanged(() => SurfaceRight);
                    RaisePropertyChanged(() => AverageRight);
                    RaisePropertyChanged(() => MaxRight);
                }
            }
        }
        public bool RunTimer
        {
            get
            {
                return _runTimer;
            }
            set
            {
                // The dependent icon and inverse flag are raised on every assignment, even when
                // the value did not change.
                Set(ref _runTimer, value, "RunTimer");
                RaisePropertyChanged(() => ImagePlayPause);
                RaisePropertyChanged(() => InvertRunTimer);
            }
        }
        public bool InvertRunTimer
        {
            get
            {
                return !RunTimer;
            }
        }
        public ImageSource ImagePlayPause
        {
            get
            {
                if (RunTimer)
                    return ImageSource.FromFile("pause_black");
                else
                    return ImageSource.FromFile("play_black");
            }
        }
        public ImageSource ImageFootLeft
        {
            get
            {
                // The selected icon appears only when the left foot is the only one shown; with
                // both shown, both icons are plain.
                if (ShowLeftFoot && !ShowRightFoot)
                    return ImageSource.FromFile("foot_left_selected");
                else
                    return ImageSource.FromFile("foot_left");
            }
        }
        public ImageSource ImageFootRight
        {
            get
            {
                if (ShowRightFoot && !ShowLeftFoot)
                    return ImageSource.FromFile("foot_right_selected");
                else
                    return ImageSource.FromFile("foot_right");
            }
        }
        public BoardBytesSource BoardSourceRight
        {
            get
            {
                // Each read builds a new BoardBytesSource with CurrentPosition 0, so the source
                // does not keep the playback position; the view model's CurrentPosition does.
                if (_measure != null && _measure.Captures != null && _measure.Captures.Count > 0 && _measure.Captures[1].Frames != null)

                    return new BoardBytesSource() { Frames = _measure?.Captures[1].Frames, CurrentPosition = 0 };
                else
                    return null;
            }
        }
        public BoardBytesSource BoardSourceLeft
        {
            get
            {
                if (_measure != null && _measure.Captures != null && _measure.Captures.Count > 0 && _measure.Captures[0].Frames != null)

                    return new BoardBytesSource() { Frames = _measure?.Captures[0].Frames, CurrentPosition = 0 };
                else
                    return null;
            }
        }

        public bool RightFootHasVideo
        {
            get
            {
                return !string.IsNullOrEmpty(_measure?.Captures[1].MediaFilename);
            }
        }

        public bool LeftFootHasVideo
        {
            get
            {
                return !string.IsNullOrEmpty(_measure?.Captures[0].MediaFilename);
            }
        }
        public BoardBytesSource SelectedBoardSource
        {
            get
            {
                // When both feet are shown, the left source is returned.
                if (ShowLeftFoot)
                    return BoardSourceLeft;
                else
                    return BoardSourceRight;
            }
        }
        public int MinValue
        {
            get
            {
                // Takes the lowest Min over every frame of every capture, giving one value for
                // both feet; it is 0 until captures are loaded.
                if (_measure != null && _measure.Captures != null && _measure.Captures.Count > 0 && _measure.Captures[0].Frames != null)

                    return _measure.Captures.Select(c => c.Frames.Min(f => f.Min)).Min();
                else
                    return 0;
            }
        }
        public int MaxValue
        {
            get
            {
                // Same as MinValue but with the highest MaxValue over all frames of all captures.
                if (_measure != null && _measure.Captures != null && _measure.Captures.Count > 0 && _measure.Captures[0].Frames != null)
                    return _measure.Captures.Select(c => c.Frames.Max(f => f.MaxValue)).Max();
                else
                    return 0;
            }
        }
        public string SurfaceLeft
        {
            get
            {
                // Returns "-" when this capture has no frame at the position. This happens when
                // the other foot has more frames, because playback runs to the longer count. For
                // example, with 40 left frames and 50 right, positions 40 to 49 show "-" on the
                // left.
                if (BoardSourceLeft?.Frames != null && BoardSourceLeft.Frames.Count > CurrentPosition)
                    return BoardSourceLeft.Frames[CurrentPosition].Surface.ToString();
                else
                    return "-";
            }
        }
        public string MaxLeft
        {
            get
            {
                if (BoardSourceLeft?.Frames != null && BoardSourceLeft.Frames.Count > CurrentPosition)
                    return BoardSourceLeft.Frames[CurrentPosition].MaxValue.ToString();
                else
                    return "-";
            }
        }
        public string AverageLeft
        {
            get
            {
                if (BoardSourceLeft?.Frames != null && BoardSourceLeft.Frames.Count > CurrentPosition)
                    return BoardSourceLeft.Frames[CurrentPosition].Average.ToString();
                else
                    return "-";
            }
        }
        public string RatioLeft
        {
            get
            {
                // Reads the left-weight ratio from the left capture's current frame.
                if (BoardSourceLeft?.Frames != null && BoardSourceLeft.Frames.Count > CurrentPosition)
                    return BoardSourceLeft.Frames[CurrentPosition].RatioWeightLeft.ToString();
                else
                    return "-";
            }
        }
        public string RatioRight
        {
            get
            {
                if (BoardSourceRight?.Frames != null && BoardSourceRight.Frames.Count > CurrentPosition)
                    return BoardSourceRight.Frames[CurrentPosition].RatioWeightRight.ToString();
                else
                    return "-";
            }
        }
        public string SurfaceRight
        {
            get
            {
                if (BoardSourceRight?.Frames != null && BoardSourceRight.Frames.Count > CurrentPosition)
                    return BoardSourceRight.Frames[CurrentPosition].Surface.ToString();
                else
                    return "-";
            }
        }
        public string MaxRight
        {
            get
            {
                if (BoardSourceRight?.Frames != null && BoardSourceRight.Frames.Count > CurrentPosition)
                    return BoardSourceRight.Frames[CurrentPosition].MaxValue.ToString();
                else
                    return "-";
            }
        }
        public string AverageRight
        {
            get
            {
                if (BoardSourceRight?.Frames != null && BoardSourceRight.Frames.Count > CurrentPosition)
                    return BoardSourceRight.Frames[CurrentPosition].Average.ToString();
                else
                    return "-";
            }
        }
        public Measure Measure
        {
            get
            {
                return _measure;
            }
            set
            {
                _measure = value;
            }
        }
        public bool IsCameraVisible
        {
            get
            {
                return _isCameraVisible;
            }
            set
            {
                Set(() => IsCameraVisible, ref _isCameraVisible, value);
            }
        }
        public bool ShowLeftFoot
        {
            get
            {
                return _showLeftFoot;
            }
            set
            {
                // Applies the same at-least-one-foot rule as ShowRightFoot, from the left side.
                if (!value && !_showRightFoot)
                {
                    value = true;
                    ShowRightFoot = true;
                }
                Set(() => ShowLeftFoot, ref _showLeftFoot, value);
            }
        }
        public GridLength SizeLeft
        {
            get
            {
                // A star width lets the shown columns share the grid, and a width of 0 collapses
                // the hidden one.
                if (ShowLeftFoot)
                    return new Xamarin.Forms.GridLength(1, GridUnitType.Star);
                else
                    return new Xamarin.Forms.GridLength(0);
            }
        }
        public GridLength SizeRight
        {
            get
            {
                if (ShowRightFoot)
                    return new Xamarin.Forms.GridLength(1, GridUnitType.Star);
                else
                    return new Xamarin.Forms.GridLength(0);
            }
        }
        public bool ShowRightFoot
        {
            get
            {
                return _showRightFoot;
            }
            set
            {
                // At least one foot always stays shown. Hiding the right foot while the left is
                // hidden turns both back on.
                if (!value && !_showLeftFoot)
                {
                    value = true;
                    ShowLeftFoot = true;
                }

                Set(() => ShowRightFoot, ref _showRightFoot, value);
            }
        }
        public bool ShowAllFoot
        {
            get
            {
                return ShowLeftFoot && ShowRightFoot;
            }
        }

        public string Note
        {
            get
            {
                return Measure.Note;
            }
            set
            {
                Measure.Note = value;
                // Every edit starts its own delayed save, and the call is not awaited.
                NoteWithDelay();
            }
        }
        public string PhotoFile
        {
            get
            {
                return _photoFile;
            }
            set
            {
                // The save runs only when the file name actually changes.
                if (Set(() => PhotoFile, ref _photoFile, value))
                    UpdateMeasure();
            }
        }
        public string DateAndType
        {
            get
            {
                // The date is formatted with the current culture's month names.
                return Traduction.Traduire("dynamicbutton") + " - " + Measure.Date.ToString("dd MMM HH:mm");
            }
        }
        private bool canDoCommandPrint = true;
        private bool canDoCommandDelete = true;

        /// <summary>
        /// Keeps the note as it was when called, waits 800 ms, and saves only if the note is still
        /// the same, so a burst of edits ends in one save. For example, "a" typed at 0 ms and "ab"
        /// at 300 ms: the first call wakes at 800 ms, sees "ab" instead of "a" and skips; the
        /// second saves at 1100 ms.
        /// </summary>
        async void NoteWithDelay()
        {
            var before = Measure.Note;
            await Task.Delay(ThrottlePeriod);
            if (before == Measure.Note)
                await DependencyService.Get<PatientService>().UpdateMeasure(Patient.Id, _measure);
        }

        async Task UpdateMeasure()
        {
            // The early return compares only the photo; NoteWithDelay saves a note change itself.
            IsCameraVisible = false;

            // pas de changement
            if (_measure.Captures[0].MediaFilename == PhotoFile)
                return;

            //changement
            _measure.Captures[0].MediaFilename = PhotoFile;
            await DependencyService.Get<PatientService>().UpdateMeasure(Patient.Id, _measure);
        }

        void ReceivedMsg(string msg)
        {
            // Every registered instance gets every string message, so the action runs only when
            // the app's current measure is this one.
            if (GenericMsg.DeleteMeasure == msg)
            {
                if (App.CurrentContext.CurrentMeasure.Id == Measure.Id)
                    Delete();
            }
            if (GenericMsg.PrintMeasure == msg)
            {
                if (App.CurrentContext.CurrentMeasure.Id == Measure.Id)
                {
                    // Print is started without being awaited, so PrintAsked is set before printing
                    // finishes.
                    Print();
                    PrintAsked = true;
                }

            }

        }

        async Task Print()
        {
            // Turns the print command off while printing and turns it back on at the end, so a
            // second print cannot start during the first.
            WriteInitiateNewCommand(false, PrintCmd);
            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoaded = false;

            });

            // This has to run before the parameters are built, because WhitePictureOne and
            // WhitePictureTwo are read below; when either is null, the capture's board file is
            // used instead.
            await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(Patient.Id, Measure);

            // The HTML template is an embedded resource, and HtmlHelper fills its placeholders
            // from the keys of htmlParams.
            string htmlcontent = ResourceHelper.GetStringFromResourceStream("Teltenix.Moss.PrintTemplates.MeasureDynamicTemplate.html");

            // The statistics come from the current frame position, so the printout shows the frame
            // on screen when printing started.
            var htmlParams = new Dictionary<string, string>()
            {
                { "fullname", Patient.FullName },
                { "informations", Patient.GetInfo() },
                { "type", Traduction.Traduire("dynamicbutton") },
                { "Date", Measure.Date.ToString("dd MMM yyyy") },
                { "SurfaceLeft", $"S : {SurfaceLeft} cm²" },
                { "MaxLeft", $"P.Max : {MaxLeft} g/cm²" },
                { "AverageLeft", $"P.Moy : {AverageLeft} g/cm²" },
                { "SurfaceRight", $"S : {SurfaceRight} cm²" },
                { "MaxRight", $"P.Max : {MaxRight} g/cm²" },
                { "AverageRight", $"P.Moy : {AverageRight} g/cm²" },
                { "note", Note },
                { "BoardFilenameLeft", $"file://{Measure.WhitePictureOne ?? Measure.Captures[0].BoardFilename}" },
                { "BoardFilenameRight", $"file://{Measure.WhitePictureTwo ?? Measure.Captures[1].BoardFilename}" },
                { "PiedG", Traduction.Traduire("piedg") },
                { "PiedD", Traduction.Traduire("piedd") }
            };

            htmlcontent = HtmlHelper.ToGenerateString(htmlcontent, htmlParams);


            // Construction WebView
            HtmlWebViewSource source = new HtmlWebViewSource();
            source.Html = htmlcontent;
            // This WebView is not added to any page here; it is only handed to the platform print
            // service.
            WebView printWebView = new WebView();
            printWebView.Source = source;

            DependencyService.Get<IPrintService>().Print(printWebView);

            Device.BeginInvokeOnMainThread(() =>
            {
                IsLoaded = true;

            });
            WriteInitiateNewCommand(true, PrintCmd);
        }


        public Command OpenCameraCmd { get; set; }
        public Command PrintCmd { get; set; }
        public Command DeleteCmd { get; set; }
        public Command StartPauseCmd { get; set; }
        public Command StopCmd { get; set; }
        public Command NextFrameCmd { get; set; }
        public Command PreviousFrameCmd { get; set; }

        public Command ShowHideLeftCmd { get; set; }
        public Command ShowHideRightCmd { get; set; }
        public Command OpenLeftVideoCmd { get; set; }
        public Command OpenRightVideoCmd { get; set; }
        public Patient Patient { get { return App.CurrentContext.CurrentPatient; } }

        /// <summary>
        /// Returns the stored flag for Print or Delete, and true for any other command.
        /// </summary>
        private bool ReadInitiateNewCommand(Command lacommand)
        {
            bool canExecute = true;
            if (lacommand.Equals(PrintCmd))
                canExecute = canDoCommandPrint;
            if (lacommand.Equals(DeleteCmd))
                canExecute = canDoCommandDelete;
            return canExecute;
        }

        private void WriteInitiateNewCommand(bool value, Command lacommand)
        {
            if (lacommand.Equals(PrintCmd))
                canDoCommandPrint = value;
            if (lacommand.Equals(DeleteCmd))
                canDoCommandDelete = value;
            // Makes bound controls ask CanExecute again, so the new flag takes effect.
            lacommand.ChangeCanExecute();
        }

        public AnalyseDynamicViewModel(Measure measure,bool _avecmessagereceiver = false)
        {
            if (_avecmessagereceiver)
                ActiverMessagereceiver(true);
            _measure = measure;
            // Both feet start visible. The left is set first, while the right is still false,
            // which the setters allow because the value is true.
            ShowLeftFoot = true;
            ShowRightFoot = true;
            // The CanExecute lambdas read PrintCmd and DeleteCmd only when called, after the
            // properties have been assigned.
            PrintCmd = new Command(async () => { await Print(); },
            () => { return ReadInitiateNewCommand(PrintCmd); });
            DeleteCmd = new Command(async () => { await Delete(); },
            () => { return ReadInitiateNewCommand(DeleteCmd); });
            OpenCameraCmd = new Command(OpenCamera);
            StartPauseCmd = new Command(StartPause);
            StopCmd = new Command(Stop);
            NextFrameCmd = new Command(NextFrame);
            PreviousFrameCmd = new Command(PreviousFrame);

            ShowHideLeftCmd = new Command(ShowHideLeft);
            ShowHideRightCmd = new Command(ShowHideRight);

            OpenLeftVideoCmd = new Command(OpenLeftVideo);
            OpenRightVideoCmd = new Command(OpenRightVideo);

            // Null Captures means they are not loaded yet. LoadCaptures fills them and starts
            // playback. Otherwise playback is not started, and setting PhotoFile to the stored
            // name triggers UpdateMeasure, which returns early because the names match.
            if (_measure.Captures == null)
                LoadCaptures();
            else
            {
                PhotoFile = _measure.Captures[0].MediaFilename;
                IsLoaded = true;
            }
        }

        private async void OpenRightVideo(object obj)
        {
            // Opens the right foot's video in a modal viewer, only when capture 1 has a media
            // file.
            if (!string.IsNullOrEmpty(_measure.Captures[1].MediaFilename))
            {
                var vm = new ModalVideoViewerViewModel() { VideoFile = _measure.Captures[1].MediaFilename };
                await DependencyService.Get<NavigationService>().PushModal(vm);
            }
        }

        private async void OpenLeftVideo(object obj)
        {
            if (!string.IsNullOrEmpty(_measure.Captures[0].MediaFilename))
            {
                var vm = new ModalVideoViewerViewModel() { VideoFile = _measure.Captures[0].MediaFilename };
                await DependencyService.Get<NavigationService>().PushModal(vm);
            }
        }

        /// <summary>
        /// When the left foot is shown, alone or with the right, this switches to the right foot
        /// only. When only the right is shown, toggling it off is refused by the ShowRightFoot
        /// setter, which turns both feet on. So the button cycles left-only to right-only,
        /// right-only to both, and both to right-only.
        /// </summary>
        void ShowHideRight(object obj)
        {
            if (ShowLeftFoot)
            {
                ShowRightFoot = true;
                ShowLeftFoot = false;
            }
            else
                ShowRightFoot = !ShowRightFoot;
            // The foot setters raise only their own property, so every value that depends on them
            // is raised here.
            RaisePropertyChanged(() => SelectedBoardSource);
            RaisePropertyChanged(() => ShowAllFoot);
            RaisePropertyChanged(() => ImageFootRight);
            RaisePropertyChanged(() => ImageFootLeft);
        }

        /// <summary>
        /// Mirror of ShowHideRight: it switches to left-only, or from left-only back to both feet.
        /// </summary>
        void ShowHideLeft(object obj)
        {
            if (ShowRightFoot)
            {
                ShowLeftFoot = true;
                ShowRightFoot = false;
            }
            else
                ShowLeftFoot = !ShowLeftFoot;
            RaisePropertyChanged(() => SelectedBoardSource);
            RaisePropertyChanged(() => ShowAllFoot);
            RaisePropertyChanged(() => ImageFootRight);
            RaisePropertyChanged(() => ImageFootLeft);
        }

        void PreviousFrame(object obj)
        {
            if (CurrentPosition > 0)
                CurrentPosition--;
        }

        /// <summary>
        /// Counts frames using the longer capture. From the last frame it wraps to 0 and clears
        /// currentSum, so the next timed playback pauses on the first frame.
        /// </summary>
        void NextFrame(object obj)
        {
            int framesCount = 0;
            if (BoardSourceLeft.Frames.Count > BoardSourceRight.Frames.Count)
                framesCount = BoardSourceLeft.Frames.Count;
            else
                framesCount = BoardSourceRight.Frames.Count;
            if (CurrentPosition < framesCount - 1)
                CurrentPosition++;
            else
            {
                currentSum = 0;
                CurrentPosition = 0;
            }
        }

        void Stop(object obj)
        {
            RunTimer = false;
            CurrentPosition = 0;
        }

        /// <summary>
        /// Pauses when running. When resuming, currentSum is raised to at least the threshold so
        /// the first tick moves forward at once instead of waiting a second.
        /// </summary>
        void StartPause(object obj)
        {
            if (RunTimer)
            {
                RunTimer = false;
                return;
            }
            if (currentSum < StartDrawFrameAt)
                currentSum = StartDrawFrameAt;
            StartTimer();
        }
        /// <summary>
        /// Turns delete off while deleting and announces MeasureChanged through Xamarin
        /// MessagingCenter, a different channel from the MVVM Light Messenger this class listens
        /// on.
        /// </summary>
        async Task Delete()
        {
            WriteInitiateNewCommand(false, DeleteCmd);
            await DependencyService.Get<PatientService>().DeleteMeasure(Patient.Id, Measure);
            MessagingCenter.Instance.Send<ViewModelExtended>(this, GenericMsg.MeasureChanged);
            WriteInitiateNewCommand(true, DeleteCmd);


        }
        void OpenCamera(object obj)
        {
        }

        /// <summary>
        /// Board sources, MinValue and MaxValue are all computed from Captures, so they are raised
        /// once the list is loaded. After that, the photo is synced, the view is marked loaded, and
        /// playback starts.
        /// </summary>
        async void LoadCaptures()
        {
            _measure.Captures = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(_measure.Id.ToString(), StorageNameConst.Captures);
            RaisePropertyChanged(() => BoardSourceLeft);
            RaisePropertyChanged(() => BoardSourceRight);
            RaisePropertyChanged(() => MinValue);
            RaisePropertyChanged(() => MaxValue);
            RaisePropertyChanged(() => Measure);
            PhotoFile = _measure.Captures[0].MediaFilename;
            IsLoaded = true;
            StartTimer();
        }

        /// <summary>
        /// Device.StartTimer repeats the callback while it returns true. RunTimer is set before
        /// scheduling so the first tick sees it set, and the guard avoids starting a second timer
        /// while one is running.
        /// </summary>
        void StartTimer()
        {
            if (!RunTimer)
            {
                RunTimer = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(RefreshInMs), UpdatePosition);
            }
        }

        /// <summary>
        /// Each tick needs frames on both feet. It adds 50 to currentSum and advances one frame
        /// once the sum reaches 1000. After a wrap, ticks 1 to 19 reach 950 with no move, tick 20
        /// reaches 1000 and moves to frame 1, and every tick after that moves a frame because the
        /// sum keeps growing. Returning RunTimer ends the repeating timer on the first tick after
        /// RunTimer is cleared.
        /// </summary>
        bool UpdatePosition()
        {
            if (RunTimer)
            {
                if (BoardSourceLeft?.Frames != null)
                {
                    if (BoardSourceRight?.Frames != null)
                    {
                        currentSum += RefreshInMs;
                        if (currentSum >= StartDrawFrameAt)
                        {
                            int framesCount = 0;
                            if (BoardSourceLeft.Frames.Count > BoardSourceRight.Frames.Count)
                                framesCount = BoardSourceLeft.Frames.Count;
                            else
                                framesCount = BoardSourceRight.Frames.Count;
                            if (CurrentPosition < framesCount - 1)
                                CurrentPosition++;
                            else
                            {
                                currentSum = 0;
                                CurrentPosition = 0;
                            }
                        }
                    }
                }
            }
            return RunTimer;
        }

        private void ReceivePhoto(SendPhotoMsg arg)
        {
            if (Measure.Id == App.CurrentContext.CurrentMeasure.Id)
            {
                PhotoFile = arg.Filename;
            }
        }

        /// <summary>
        /// Activating is idempotent through messagereceiverActif. Deactivating also stops playback
        /// by clearing RunTimer.
        /// </summary>
        public void ActiverMessagereceiver(bool actif)
        {
            if (actif)
            {
                if (!messagereceiverActif)
                {
                    Messenger.Default.Register<string>(this, ReceivedMsg);
                    messagereceiverActif = true;
                }
            }
            else
            {
                RunTimer = false;
                Messenger.Default.Unregister<string>(this, ReceivedMsg);
                messagereceiverActif = false;
            }
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving the page stops playback and message handling. Coming back registers again
            // but does not restart the timer.
            ActiverMessagereceiver(false);
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            ActiverMessagereceiver(true);
        }

    }
}
