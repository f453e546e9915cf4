/*
 * Exports the locally stored patients that have measures, with their captures, either to a JSON
 * file (USB) or over a socket to the address given in a scanned QR badge. Both paths build the
 * same payload: each measure gets a CapturesDTO list filled from the captures stored under its Id,
 * holding frame data and, when present, the media file read as a string, and the patient list is
 * then serialized to JSON. After a successful export the user is asked whether to delete all
 * patients, and the modal page is closed. IsSynchro marks a socket transfer in progress and makes
 * Close do nothing until it ends.
 */
using System;
using Teltenix.Moss.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;
using Teltenix.Moss.Models;
using System.Linq;
using PCLStorage;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
namespace Teltenix.Moss.UI.Sync
{
    public class SyncScanViewModel : Models.ViewModelExtended
    {
        /// <summary>
        /// The scanner starts active; both flags are turned off once a matching badge starts a
        /// transfer.
        /// </summary>
        private bool _isAnalyzing = true;
        private bool _isScanning = true;
        /// <summary>
        /// Lowered for the length of a USB export and raised again when it ends.
        /// </summary>
        private bool _syncButen = true;
        private bool _isSynchro;
        private string _text;
        private bool _syncOk;
        private bool _syncNok;

        private bool _IsANDROID;

        private bool _IsIOS;

        /// <summary>
        /// Shown when the phone is on no network, or on a different one than the badge names.
        /// </summary>
        private bool _changeWifiIsVisible;


        public Command CloseCmd { get; set; }
        public Command QRScanResultCmd { get; set; }
        public Command OpenWifiManagerCmd { get; set; }
        public Command USBSyncCmd { get; set; }

        public ZXing.Result Result { get; set; }

        public bool IsAnalyzing
        {
            get
            {
                return _isAnalyzing;
            }
            set
            {
                Set(() => IsAnalyzing, ref _isAnalyzing, value);
            }
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                Set(() => IsScanning, ref _isScanning, value);
            }
        }

        public bool SyncButen
        {
            get
            {
                return _syncButen;
            }
            set
            {
                Set(() => SyncButen, ref _syncButen, value);
            }
        }


        public bool IsSynchro
        {
            get
            {
                return _isSynchro;
            }
            set
            {
                Set(() => IsSynchro, ref _isSynchro, value);
            }
        }


        public String Text
        {
            get
            {
                return _text;
            }
            set
            {
                Set(() => Text, ref _text, value);
            }
        }

        public bool SyncOk
        {
            get
            {
                return _syncOk;
            }
            set
            {
                Set(() => SyncOk, ref _syncOk, value);
                // Keeps SyncNok as the opposite of SyncOk after each set, so assigning SyncOk
                // alone changes both flags.
                SyncNok = !_syncOk;
            }
        }

        public bool SyncNok
        {
            get
            {
                return _syncNok;
            }
            set
            {
                Set(() => SyncNok, ref _syncNok, value);
            }
        }


        public bool IsANDROID
        {
            get
            {
                return _IsANDROID;
            }
            set
            {
                Set(() => IsANDROID, ref _IsANDROID, value);
            }
        }

        public bool IsIOS
        {
            get
            {
                return _IsIOS;
            }
            set
            {
                Set(() => IsIOS, ref _IsIOS, value);
            }
        }

        public bool ChangeWifiIsVisible
        {
            get
            {
                return _changeWifiIsVisible;
            }
            set
            {
                Set(() => ChangeWifiIsVisible, ref _changeWifiIsVisible, value);
            }
        }


        public SyncScanViewModel()
        {
            // Backing fields are written directly, so no change notification is raised here; at
            // most one of the two flags becomes true.
            if (Device.RuntimePlatform == Device.Android)
            {
                _IsANDROID = true;
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                _IsIOS = true;
            }
            CloseCmd = new Command(Close);
            OpenWifiManagerCmd = new Command(OpenWifiManager);
            // A typed command: its parameter is the decoded ZXing Result.
            QRScanResultCmd = new Command<Result>(QRScanResult);
            USBSyncCmd = new Command(SyncUsb);
            // Puts the initial scan prompt in Text and hides the Wi-Fi button.
            Reset();
        }

        private async void SyncUsb()
        {
            // Disables the USB button until the export finishes.
            SyncButen = false;
            SyncOk = false;
            // Set after SyncOk because SyncOk's setter has just made SyncNok true; both flags stay
            // false until the export ends.
            SyncNok = false;
            // The storage permission check runs on a worker thread; if it is refused, the else
            // branch shows the failure state.
            if (await Task.Run(() => DependencyService.Get<IPermissionService>().StockagePermission()))
            {
                try
                {
                    var allPatients = await DependencyService.Get<PatientService>().GetPatients();
                    // Only patients with at least one measure are exported; with none, the payload
                    // is an empty JSON array.
                    List<Patient> patients = allPatients.Where(p => p.Measures != null && p.Measures.Count > 0).ToList();
                    for (int indexpatient = 0; indexpatient < patients.Count(); indexpatient++)
                    {
                        for (int indexmeasure = 0; indexmeasure < patients[indexpatient].Measures.Count(); indexmeasure++)
                        {
                            // Captures are kept apart from the patient record, stored under the
                            // measure Id text in the Captures store, and are attached here as DTOs
                            // so they are serialized with the measure.
                            List<Capture> capturedatas = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(patients[indexpatient].Measures[indexmeasure].Id.ToString(), StorageNameConst.Captures);
                            patients[indexpatient].Measures[indexmeasure].CapturesDTO = new List<CaptureDTO> { };
                            foreach (Capture c in capturedatas)
                            {
                                CaptureDTO cdto = new CaptureDTO { };
                                // Each frame is reduced to its Data alone.
                                cdto.Frames = c.Frames.Select(f => f.Data).ToList();
                                if (c.MediaFilename != null)
                                {
                                    // The media file is looked up by name in the illustrations
                                    // folder, and its content goes into the DTO as a string.
                                    string folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
                                    string pathfile = Path.Combine(folder, c.MediaFilename);
                                    cdto.Media = await DependencyService.Get<IFileService>().Media2string(pathfile);
                                }
                                patients[indexpatient].Measures[indexmeasure].CapturesDTO.Add(cdto);
                            }
                        }
                    }

                    string jsonText = JsonConvert.SerializeObject(patients);
                    // SaveFileTxt's result becomes SyncOk, so a failed write turns SyncNok on and
                    // skips the delete prompt.
                    SyncOk = await DependencyService.Get<IFileService>().SaveFileTxt("Synch.json", jsonText, null);

                    // Data is offered for deletion only once it has been exported.
                    if (SyncOk && await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Traduction.Traduire("del"), Traduction.Traduire("deldefinmessynchro"), Traduction.Traduire("yes"), Traduction.Traduire("no")))
                    {
                        // Shown while the patients are cleared; the one-second delay keeps it
                        // visible before the page closes.
                        Text = Traduction.Traduire("delProcessing");

                        await DependencyService.Get<PatientService>().Clear();
                        await Task.Delay(1000);
                    }
                    // Close pops the modal unless IsSynchro is true, and the USB path never sets
                    // IsSynchro.
                    Close(null);

                }
                catch (Exception e)
                {
                    // Any failure while building or saving the payload is shown with the exception
                    // message, and the page stays open.
                    Text = Traduction.Traduire("transferKo") + e.Message;
                }
            }
            else
            {
                // SyncOk's setter turns SyncNok on here, which shows the failure when permission
                // is refused.
                SyncOk = false;
            }
            // Re-enabled on every path out of the permission check, including after an exception.
            SyncButen = true;
        }

        public void Reset()
        {
            Text = Traduction.Traduire("scansoft");
            ChangeWifiIsVisible = false;
        }

        private void OpenWifiManager(object obj)
        {
            DependencyService.Get<IConnectivityService>().OpenWifiManager();
            DependencyService.Get<NavigationService>().PopModal();
        }

        private async void QRScanResult(Result obj)
        {
            string jsonscanInfo = "";
            // Badge text may hold only key-value pairs without braces. Text starting with a quote,
            // such as "SSID":"a","IP":"b", is wrapped into {"SSID":"a","IP":"b"} so it parses as
            // an object.
            if (obj.Text.StartsWith("\""))
            {
                jsonscanInfo = "{" + obj.Text + "}";
            }
            else
            {
                jsonscanInfo = obj.Text;
            }
            ScanInformation scanInfo = null;
            // Invalid JSON is swallowed and leaves scanInfo null, which the next check handles
            // like any unrelated code.
            try { scanInfo = JsonConvert.DeserializeObject<ScanInformation>(jsonscanInfo); } catch (JsonException) { }
            // Not a badge of the software (no network name in it): scanning goes on.
            if (scanInfo?.SSID == null)
            {
                Text = Traduction.Traduire("scansoft");
                return;
            }

            // The phone must already be on the network named in the badge. Otherwise the user is
            // told, the Wi-Fi button is shown, and scanning continues.
            string ssid = DependencyService.Get<IConnectivityService>().GetSSID(true);
            if (string.IsNullOrEmpty(ssid))
            {
                Text = Traduction.Traduire("notWifiConnect");
                ChangeWifiIsVisible = true;
                return;
            }
            // Both names are upper-cased, so letter case is ignored: "Lab" matches "LAB".
            if (ssid.ToUpper() != scanInfo.SSID.ToUpper())
            {
                Text = Traduction.Traduire("connectTo") + scanInfo.SSID + "'";
                ChangeWifiIsVisible = true;
                return;
            }
            // Scanning and analysis are switched off for the rest of the transfer, and IsSynchro
            // makes Close do nothing until it is cleared.
            IsAnalyzing = false;
            IsScanning = false;
            IsSynchro = true;
            Text = Traduction.Traduire("waitSynchro");
            try
            {
                var allPatients = await DependencyService.Get<PatientService>().GetPatients();
                List<Patient> patients = allPatients.Where(p => p.Measures != null && p.Measures.Count > 0).ToList();
                for (int indexpatient = 0; indexpatient < patients.Count(); indexpatient++)
                {
                    for (int indexmeasure = 0; indexmeasure < patients[indexpatient].Measures.Count(); indexmeasure++)
                    {
                        List<Capture> capturedatas = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(patients[indexpatient].Measures[indexmeasure].Id.ToString(), StorageNameConst.Captures);
                        patients[indexpatient].Measures[indexmeasure].CapturesDTO = new List<CaptureDTO> { };
                        foreach (Capture c in capturedatas)
                        {
                            CaptureDTO cdto = new CaptureDTO { };
                            cdto.Frames = c.Frames.Select(f => f.Data).ToList();
                            if (c.MediaFilename != null)
                            {
                                string folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
                                string pathfile = Path.Combine(folder, c.MediaFilename);
                                cdto.Media = await DependencyService.Get<IFileService>().Media2string(pathfile);
                            }
                            patients[indexpatient].Measures[indexmeasure].CapturesDTO.Add(cdto);
                        }
                    }
                }
                string jsonText = JsonConvert.SerializeObject(patients);
                // The JSON is sent to the IP and port carried by the badge. Success is reported as
                // soon as this call returns.
                DependencyService.Get<IConnectivitySocket>().OnTimeDataSend(scanInfo.IP, scanInfo.Port, jsonText);
                Text = Traduction.Traduire("synchroOk");
                IsSynchro = false;
                // The delete prompt runs on the main thread, on the first page of the modal stack
                // rather than on MainPage. This method does not await it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.FirstOrDefault().DisplayAlert(Traduction.Traduire("del"), Traduction.Traduire("deldefinmessynchro"), Traduction.Traduire("yes"), Traduction.Traduire("no")))
                    {
                        Text = Traduction.Traduire("delProcessing");

                        await DependencyService.Get<PatientService>().Clear();
                        await Task.Delay(1000);
                    }
                    // IsSynchro was cleared above, so this Close pops the modal.
                    Close(null);
                });
            }
            catch (Exception e)
            {
                Text = Traduction.Traduire("transferKo") + e.Message;
                // Clearing IsSynchro lets the page be closed again after a failure; scanning stays
                // off.
                IsSynchro = false;
            }
        }

        private async void Close(object obj)
        {
            // Does nothing while a socket transfer is running, so the page cannot be dismissed in
            // the middle of a transfer.
            if (!IsSynchro)
                await DependencyService.Get<NavigationService>().PopModal();
        }
    }
}
