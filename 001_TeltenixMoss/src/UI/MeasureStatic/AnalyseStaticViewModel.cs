/*
 * View model for one static measurement: it holds a Measure, loads its captures from storage when
 * they are missing, shows the first frame's figures, the photo and the note, and runs five
 * commands (print, open camera, delete, open photo, delete photo). Each command's enabled state
 * sits in its own flag. The flag is cleared before the command's async work and set again after
 * it, so the button stays disabled while the work runs. Photo and note changes are saved through
 * UpdateMeasure, and the note only once it has been stable for ThrottlePeriod. Messenger handlers
 * are registered on appearing and removed on disappearing, and the camera popup's result is
 * collected by a separate one-shot handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.ModalPhoto;
using Teltenix.Moss.UI.ModalPhotoViewer;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasureStatic
{
	public class AnalyseStaticViewModel : ViewModelExtended
	{
		#region Variable & Constante

		/// <summary>
		/// Debounce window for SaveNoteWithDelay: an edit is saved only if the note is unchanged
		/// 800 ms later.
		/// </summary>
		private const int ThrottlePeriod = 800; // in Ms.

		private Measure _measure;
		private bool _takePhotoEn = false;

		public bool PrintAsked = false; // true when print is required

		private string _photoFile;

		private bool _rotateImagePreview = false; // for android preview non grey capture!

		private bool _refreshAction = false;

		bool canDoCommandPrint = true;
		bool canDoCommandOpencamera = true;
		bool canDoCommandDelete = true;
		bool canDoCommandOpenPhoto = true;
		bool canDoCommandDelPhoto = true;

		/// <summary>
		/// Guards ActiverMessagereceiver so the same handlers are not registered twice.
		/// </summary>
		bool messagereceiverActif = false;

		#endregion

		#region Commands

		public Command OpenCameraCmd { get; set; }
		public Command OpenPhotoCmd { get; set; }
		public Command PrintCmd { get; set; }
		public Command DeleteCmd { get; set; }
		public Command DelPhotoCmd { get; set; }

		#endregion

		#region Composante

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

		public bool TakePhotoEn
		{
			get
			{
				return _takePhotoEn;
			}
			set
			{
				_takePhotoEn = value;
			}
		}

		public string PhotoFile
		{
			get { return _photoFile; }
			set
			{
				// Set returns true only when the value really changes. UpdateMeasure runs only
				// once IsLoaded is true, so assigning PhotoFile in the constructor or in
				// LoadCaptures does not write back. HasNoPhoto is raised whether or not the value
				// changed.
				if (Set(() => PhotoFile, ref _photoFile, value))
				{
					if (IsLoaded)
					{
						UpdateMeasure();
					}
				}
				RaisePropertyChanged(() => HasNoPhoto);
			}
		}

		public bool RotateImagePreview // for android preview non grey capture!
		{
			get
			{
				// True on every platform except Android.
				bool repondre = true;

				if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
				{
					repondre = false;
				}

				return repondre;
			}
		}

		public bool HasNoPhoto
		{
			get
			{
				return string.IsNullOrEmpty(PhotoFile);
			}
		}

		public bool RefreshAction
		{
			get { return _refreshAction; }
			set
			{
				_refreshAction = value;
			}
		}

		public Teltenix.Moss.Models.Frame Frame
		{
			get
			{
				// Stays null until the captures are loaded. Once they are, it is always the first
				// frame of the first capture.
				if (Measure != null && Measure.Captures != null && Measure.Captures.Count > 0 && Measure.Captures[0].Frames != null)
				{
					return Measure.Captures[0].Frames[0];
				}
				else
				{
					return null;
				}
			}
		}

		public string Note
		{
			get
			{
				return this.Measure.Note;
			}
			set
			{
				// The note is changed in place on the Measure, so UpdateMeasure later saves it
				// with the rest of the object.
				if (Measure.Note != value)
				{
					Measure.Note = value;
					SaveNoteWithDelay();
				}
			}
		}
		public string DateAndType
		{
			get
			{
				// Translated label, then " - ", then the measure date as day, short month name and
				// 24-hour time.
				return Traduction.Traduire("statbutton") + " - " + this.Measure.Date.ToString("dd MMM HH:mm");
			}
		}

		public Patient Patient
		{
			get
			{
				return App.CurrentContext.CurrentPatient;
			}
		}


		#endregion

		/// <summary>
		/// Registration is skipped if the handlers are already active. Unregistration runs every
		/// time it is asked for, whatever the flag says.
		/// </summary>
		public void ActiverMessagereceiver(bool actif)
		{
			if(actif)
			{
				if(!messagereceiverActif)
				{
					// Check messaging
					Messenger.Default.Register<string>(this, ReceivedMsg);
					Messenger.Default.Register<SendPhotoMsg>(this, ReceivePhoto);
					messagereceiverActif = true;
				}
			}
			else
			{
				Messenger.Default.Unregister<string>(this, ReceivedMsg);
				Messenger.Default.Unregister<SendPhotoMsg>(this, ReceivePhoto);
				messagereceiverActif = false;
			}


		}

		#region Constructor & Methods

		/// <summary>
		/// When Captures is null, LoadCaptures runs without being awaited, so the constructor
		/// returns before loading finishes and IsLoaded is set later. PhotoFile is assigned before
		/// IsLoaded in both paths, so the initial value is not saved.
		/// </summary>
		public AnalyseStaticViewModel(Measure measure, bool _avecmessagereceiver = false, bool _photoTakeEn = true)
		{
			if (_avecmessagereceiver)
			{
				ActiverMessagereceiver(true);

			}
			this.TakePhotoEn = _photoTakeEn;
			_measure = measure;

			// Every command's canExecute reads its flag through ReadInitiateNewCommand.
			this.PrintCmd = new Command(
				async () => await Print(),
				() => this.ReadInitiateNewCommand(this.PrintCmd)
			);

			this.OpenCameraCmd = new Command(
				async () => await OpenCamera(),
				() => this.ReadInitiateNewCommand(this.OpenCameraCmd)
			);

			this.DeleteCmd = new Command(
				async () => await Delete(),
				() => this.ReadInitiateNewCommand(this.DeleteCmd)
			);

			this.OpenPhotoCmd = new Command(
				async () => await OpenPhoto(),
				() => this.ReadInitiateNewCommand(this.OpenPhotoCmd)
			);
			this.DelPhotoCmd = new Command(
				async () => await DelPhoto(),
				() => this.ReadInitiateNewCommand(this.DelPhotoCmd)
			);
			if (_measure.Captures == null)
			{
				LoadCaptures();
			}
			else
			{
				PhotoFile = _measure.Captures[0].MediaFilename;
				this.IsLoaded = true;
			}
		}

		/// <summary>
		/// Finds the flag for a command by reference equality. A command that matches none of the
		/// five returns true.
		/// </summary>
		private bool ReadInitiateNewCommand(Command lacommand)
		{
			bool choose = true;

			if (lacommand.Equals(PrintCmd))
			{
				choose = canDoCommandPrint;
			}

			if (lacommand.Equals(this.OpenCameraCmd))
			{
				choose = canDoCommandOpencamera;
			}

			if (lacommand.Equals(this.DeleteCmd))
			{
				choose = canDoCommandDelete;
			}

			if (lacommand.Equals(this.OpenPhotoCmd))
			{
				choose = canDoCommandOpenPhoto;
			}

			if (lacommand.Equals(this.DelPhotoCmd))
			{
				choose = canDoCommandDelPhoto;
			}

			return choose;

		}
		/// <summary>
		/// After updating the flag, ChangeCanExecute makes the bound control query canExecute
		/// again.
		/// </summary>
		private void WriteInitiateNewCommand(bool value, Command lacommand)
		{
			if (lacommand.Equals(PrintCmd))
			{
				canDoCommandPrint = value;
			}

			if (lacommand.Equals(this.OpenCameraCmd))
			{
				canDoCommandOpencamera = value;
			}

			if (lacommand.Equals(this.DeleteCmd))
			{
				canDoCommandDelete = value;
			}

			if (lacommand.Equals(this.OpenPhotoCmd))
			{
				canDoCommandOpenPhoto = value;
			}

			if (lacommand.Equals(this.DelPhotoCmd))
			{
				canDoCommandDelPhoto = value;
			}

			lacommand.ChangeCanExecute();
		}

		/// <summary>
		/// Drops the SendPhotoMsg handler first. It then refreshes PhotoFile, which becomes null if
		/// captures are still loading. Delete and print act only when the app's current measure is
		/// this one.
		/// </summary>
		void ReceivedMsg(string msg)
		{
			Messenger.Default.Unregister<SendPhotoMsg>(this, ReceivePhoto);
			// Captures may still be loading.
			PhotoFile = _measure.Captures?[0].MediaFilename;
			if (GenericMsg.DeleteMeasure == msg &&
				App.CurrentContext.CurrentMeasure.Id == this.Measure.Id)
			{
				Delete();
			}
			if (GenericMsg.PrintMeasure == msg &&
				App.CurrentContext.CurrentMeasure.Id == this.Measure.Id)
			{
				this.PrintAsked = true;
				Print();
			}
		}

		/// <summary>
		/// Captures are stored under the measure id. Frame and Measure are raised so bindings pick
		/// up the loaded data, and IsLoaded is set last so that assigning PhotoFile does not
		/// trigger a save.
		/// </summary>
		private async void LoadCaptures()
		{
			this.Measure.Captures =
				await DependencyService.Get<StorageService>()
					.LoadObject<List<Capture>>(_measure.Id.ToString(), StorageNameConst.Captures);
			RaisePropertyChanged("Frame");
			RaisePropertyChanged(() => Measure);
			PhotoFile = _measure.Captures[0].MediaFilename;
			this.IsLoaded = true;
		}

		private async Task Delete()
		{
			WriteInitiateNewCommand(false, DeleteCmd);
			await DependencyService.Get<PatientService>().DeleteMeasure(Patient.Id, this.Measure);
			// Tells other view models that the measure list changed.
			MessagingCenter.Instance.Send<ViewModelExtended>(this, GenericMsg.MeasureChanged);
			WriteInitiateNewCommand(true, DeleteCmd);
		}

		/// <summary>
		/// The permission check comes first. The one-shot handler is registered before the modal is
		/// pushed so the popup's result can reach SendPhotoMsgReceived. The command is enabled
		/// again once PushModal returns.
		/// </summary>
		private async Task OpenCamera()
		{
			WriteInitiateNewCommand(false, OpenCameraCmd);
			// check if camera use is allowded
			if (DependencyService.Get<IPermissionService>().Camerapermission())
			{
				// Prepare message receiver
				Messenger.Default.Register<SendPhotoMsgFromPopup>(this, SendPhotoMsgReceived);
				var viewmodelPopup = new ModalPhotoViewModel(this.Measure.Id);
				await DependencyService.Get<NavigationService>()
					.PushModal(viewmodelPopup, true);
			}
			WriteInitiateNewCommand(true, OpenCameraCmd);

		}

		private async Task OpenPhoto()
		{
			WriteInitiateNewCommand(false, OpenPhotoCmd);
			var viewmodel = new ModalPhotoViewerViewModel(PhotoFile);
			await DependencyService.Get<NavigationService>()
				.PushModal(viewmodel, true);
			WriteInitiateNewCommand(true, OpenPhotoCmd);
		}

		private async Task DelPhoto()
		{
			WriteInitiateNewCommand(false, DelPhotoCmd);
			//effectuer la suppression de la photo d'un point de mesure.
			await DependencyService.Get<PatientService>().DeletePhotoOfMeasure(Patient.Id, this.Measure);
			// Because IsLoaded is true here, setting PhotoFile to null also runs UpdateMeasure,
			// which clears the capture's MediaFilename. RefreshAction is flipped only to make
			// bindings refresh.
			PhotoFile = null;
			RefreshAction = !RefreshAction;
			RaisePropertyChanged(() => RefreshAction);
			RaisePropertyChanged(() => HasNoPhoto);
			WriteInitiateNewCommand(true, DelPhotoCmd);
		}

		private async void SendPhotoMsgReceived(SendPhotoMsgFromPopup obj)
		{
			// The handler removes itself, so each camera opening delivers at most one photo. The
			// photo is applied only if it belongs to this measure, but the refresh happens either
			// way.
			Messenger.Default.Unregister<SendPhotoMsgFromPopup>(this, SendPhotoMsgReceived);
			if (Measure.Id == obj.IdMeasure)
			{
				PhotoFile = obj.Filename;
			}
			RefreshAction = !RefreshAction;
			RaisePropertyChanged(() => RefreshAction);
			RaisePropertyChanged(() => HasNoPhoto);
		}

		private async void SaveNoteWithDelay()
		{
			// Example: the note becomes "a" at 0 ms and "ab" at 300 ms. The first call sees "ab"
			// at 800 ms, which differs from "a", so it skips the save. The second call sees "ab"
			// at 1100 ms and saves.
			var before = Measure.Note;
			await Task.Delay(ThrottlePeriod);
			if (before == Measure.Note)
			{
				await UpdateMeasure();
			}
		}


		private async Task UpdateMeasure()
		{
			// update measure in file system and server
			// note and frame already updated by reference

			if (_measure.Captures[0].MediaFilename != PhotoFile)
			{
				_measure.Captures[0].MediaFilename = PhotoFile;
			}

			await DependencyService.Get<PatientService>().UpdateMeasure(Patient.Id, _measure);
		}



		private async Task Print()
		{
			// The screen is marked as not loaded while printing and is restored on the main thread
			// at the end.
			Device.BeginInvokeOnMainThread(() =>
			{
				IsLoaded = false;
			});
			WriteInitiateNewCommand(false, PrintCmd);

			// avant de lancer l'impression et de calculer le rendu, nous allons créer la légende
			await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(this.Patient.Id, this.Measure);

			String html = ResourceHelper.GetStringFromResourceStream("Teltenix.Moss.PrintTemplates.MeasureTemplate.html");
			// Keys are substituted into the embedded template by HtmlHelper. PhotoFilename becomes
			// an empty string when there is no photo and an img tag otherwise.
			var keysforhtml = new Dictionary<string, string>
			{
				{"fullname", Patient.FullName},
				{"informations", Patient.GetInfo()},
				{"type", Traduction.Traduire("statbutton")},
				{"Date",Measure.Date.ToString("dd MMM yyyy")},
				{"SurfaceLeft", "S : " + Frame.SurfaceLeft +" cm²"},
				{"MaxLeft", "P.Max : " +Frame.MaxLpress +" g/cm²"},
				{"AverageLeft", "P.Moy : " + Frame.AverageLeft +" g/cm²"},
				{"RatioWeightLeft", "Rep : " + Frame.RatioWeightLeft + " %"},
				{"SurfaceRight", "S : " + Frame.SurfaceRight +" cm²"},
				{"MaxRight", "P.Max : " + Frame.MaxRpress + " g/cm²"},
				{"AverageRight", "P.Moy : " +Frame.AverageRight + " g/cm²"},
				{"RatioWeightRight",  "Rep : " + Frame.RatioWeightRight + " %"},
				{"note", Note},
				{"PhotoFilename",string.IsNullOrEmpty(Measure.Captures[0].MediaFilename)?"":"<img src='file://" + Measure.Captures[0].MediaFilename +"'  width='90' height='140' '/>"},

				// Affichage de la WhitePicture ou image de la base suivant disponibilité de del a légende sur l'image
				{"BoardFilename", "file://" + (Measure.WhitePictureOne ?? Measure.Captures[0].BoardFilename) },

				{"PiedG", Traduction.Traduire("piedg")},
				{"PiedD", Traduction.Traduire("piedd")}
			};
			html = HtmlHelper.ToGenerateString(html, keysforhtml);

			var source = new HtmlWebViewSource
			{
				Html = html
			};
			// The generated HTML is wrapped in a WebView and handed to the platform print service.
			var webview = new WebView
			{
				Source = source
			};
			DependencyService.Get<IPrintService>().Print(webview);
			WriteInitiateNewCommand(true, PrintCmd);
			Device.BeginInvokeOnMainThread(() =>
			{
				IsLoaded = true;
			});
		}

		#endregion

		#region Messages

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// Stops handling messages while the page is hidden.
			ActiverMessagereceiver(false);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			{
				// Registers again when the page returns, and the flag prevents duplicate handlers.
				ActiverMessagereceiver(true);
			}
		}

		#endregion

		private void ReceivePhoto(SendPhotoMsg arg)
		{
			// The photo is taken only when the app's current measure is this one.
			if (this.Measure.Id == App.CurrentContext.CurrentMeasure.Id)
			{
				PhotoFile = arg.Filename;
			}
		}
	}
}
