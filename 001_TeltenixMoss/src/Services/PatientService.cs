/*
 * Keeps the list of patients and their measures in one JSON file through StorageService, and keeps
 * each measure's captures in a separate file named by the measure id inside the Captures
 * subfolder. Methods that change data reload a fresh deserialized list with GetPatients, change it
 * and write it back whole with SavePatients. Changes made to objects from an earlier load are
 * stored only when they go through such a save. AddMeasure, UpdateMeasure and DeleteMeasure also
 * point App.CurrentContext.CurrentPatient at the patient instance they just saved. Deleting a
 * measure, a patient or everything removes capture files from storage before the list is
 * rewritten.
 */
using System;
using System.Collections.Generic;
using Teltenix.Moss.Models;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using System.Threading;
[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Services.PatientService))]
namespace Teltenix.Moss.Services
{
	public class PatientService
	{
		/// <summary>
		/// Only UpdatePatient takes this lock, so it serializes concurrent UpdatePatient calls on
		/// this instance; the other methods read and write the list without it.
		/// </summary>
		readonly SemaphoreSlim semaLock = new SemaphoreSlim(1,1);

		public async Task<List<Patient>> GetPatients()
		{
			var result = await DependencyService.Get<StorageService>().LoadObject<List<Patient>>(StorageNameConst.Patients);
			// Null when the file is missing or empty, because LoadObject then returns default;
			// otherwise newest LastActivity comes first, so activities at times 3, 1 and 7 come
			// back as 7, 3, 1.
			return result == null ? null : result.OrderByDescending(p => p.LastActivity).ToList();
		}

		public async Task SavePatients (List<Patient> patients)
		{
			// Overwrites the whole patients file with the given list; an empty list is stored as
			// an empty array, which GetPatients then returns as an empty list rather than null.
			await DependencyService.Get<StorageService>().SaveObject(patients, StorageNameConst.Patients);
		}

		public async Task DeletePatient(Patient patient)
		{

			if(patient.Measures!=null)
			foreach (var lamesure in patient.Measures)
				{
					// Captures are read back from their own file so that DeleteMeasure knows which
					// media and board files to remove.
					var captures = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(lamesure.Id.ToString(), StorageNameConst.Captures);

					lamesure.Captures = captures;

					// DeleteMeasure reloads and saves its own deserialized copy of the list, so
					// removing the measure there leaves the patient.Measures being iterated here
					// unchanged.
					await DeleteMeasure(patient.Id, lamesure);
					await Task.Delay(100);
				}

			// Reloaded after the measure deletions so the patient is removed from the list those
			// saves left behind; every entry with the same Id is dropped.
			var patients = await GetPatients();
			patients.RemoveAll(p => p.Id == patient.Id);
			await SavePatients(patients);
		}

		public async Task UpdatePatient(Patient patient)
		{
			try
			{
				await semaLock.WaitAsync();

				var patients = await GetPatients();
				var indice = -1;
				for (var i = 0; i < patients.Count; i++)
				{
					// There is no break, so with duplicate Ids the last match is the one updated.
					if (patients[i].Id == patient.Id)
						indice = i;
				}
				// Only Birthday, Size, ShoeSize and Weight are copied and other fields of the
				// argument are ignored; an unknown Id still rewrites the file unchanged.
				if (indice > -1)
				{
					patients[indice].Birthday = patient.Birthday;
					patients[indice].Size = patient.Size;
					patients[indice].ShoeSize = patient.ShoeSize;
					patients[indice].Weight = patient.Weight;
				}
				await SavePatients(patients);
			}
			finally { semaLock.Release(); }
		}

		internal async Task AddMeasure(Guid id, Measure measure)
		{
			var patients = await GetPatients();
			// FirstOrDefault then IndexOf finds the first patient with this Id; an unknown Id
			// gives null, and IndexOf then gives -1.
			var index = patients.IndexOf(patients.FirstOrDefault(p=>p.Id == id));
			if (patients[index].Measures == null)
				patients[index].Measures = new List<Measure>();
			patients[index].Measures.Add(measure);
			// Keeps measures sorted newest Date first, so a new measure dated between two existing
			// ones lands between them, not at the end.
			patients[index].Measures = patients[index].Measures.OrderByDescending(m => m.Date).ToList();
			await SavePatients(patients);
			// Captures also go to their own file, named by the measure id in the Captures
			// subfolder, which DeletePatient and Clear load back.
			await DependencyService.Get<StorageService>().SaveObject<List<Capture>>(measure.Captures, measure.Id.ToString(), StorageNameConst.Captures);
			// Points the current context at the instance just saved, not at the caller's object.
			App.CurrentContext.CurrentPatient = patients[index];
		}

		public async Task<int> GetNumLock(Guid idpatient, int dist)
		{
			var patients = await GetPatients();
			int distant = 0;
			if (patients == null)
				return distant; 
			var index = patients.IndexOf(patients.FirstOrDefault(p => p.Id == idpatient));
			try
			{
				// Because ^ binds looser than * and +, this is (first UTF-8 byte × byte count) XOR
				// (dist × 101); LastName "Ab" with dist 3 gives (65 × 2) ^ 303 = 130 ^ 303 = 429.
				distant = System.Text.Encoding.UTF8.GetBytes(patients[index].LastName)[0] * (System.Text.Encoding.UTF8.GetByteCount(patients[index].LastName)) ^ (dist * 100) + dist;
			}
			catch { }
			// Stays 0 when the Id is unknown (index -1) or LastName is empty or null, since the
			// resulting exception is swallowed.
			return distant;
		}

		public async Task UpdateMeasure(Guid id, Measure measure)
		{
			var patients = await GetPatients();
			if (patients == null)
				return;
			var index = patients.IndexOf(patients.FirstOrDefault(p => p.Id == id));
			if (patients[index].Measures == null)
				patients[index].Measures = new List<Measure>();
			// Replaces the measure with the same Id in place; the list is not re-sorted by Date
			// afterwards.
			var index1 = patients[index].Measures.IndexOf(patients[index].Measures.FirstOrDefault(m => m.Id == measure.Id));
			patients[index].Measures[index1] = measure;
			await SavePatients(patients);
			// The captures file is rewritten too, so it matches the replaced measure.
			await DependencyService.Get<StorageService>().SaveObject<List<Capture>>(measure.Captures, measure.Id.ToString(), StorageNameConst.Captures);
			App.CurrentContext.CurrentPatient = patients[index];
		}

		public async Task DeletePhotoOfMeasure(Guid idPatient, Measure measure)
		{
			var patients = await GetPatients();
			var index = patients.IndexOf(patients.FirstOrDefault(p => p.Id == idPatient));
			// Removes only media files, never board files; Android looks in the Captures subfolder
			// and iOS in the base folder, and other platforms delete nothing but still clear the
			// name.
			if (measure.Captures != null) {
				foreach (var lacapture in measure.Captures) {
					// A failure on one capture is swallowed and the loop moves on to the next.
					try {
						if (lacapture.MediaFilename != null) {
							
							if (Device.RuntimePlatform == Device.Android) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.MediaFilename), StorageNameConst.Captures);	
							}

							if (Device.RuntimePlatform == Device.iOS) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.MediaFilename));
							}

							// Clearing the name means the captures file saved below no longer
							// points at the removed file.
							lacapture.MediaFilename = null;
						}

					}
					catch (Exception) {
					}
				}
			}
				
			try
			{	await DependencyService.Get<StorageService>().SaveObject<List<Capture>>(measure.Captures, measure.Id.ToString(), StorageNameConst.Captures);
				// The patients list is written back as loaded, with no change made to it here.
				await SavePatients(patients);

			}
			catch (Exception)
			{

			}
		}

		public async Task DeleteMeasure(Guid idPatient, Measure measure)
		{
			var patients = await GetPatients();
			var index = patients.IndexOf(patients.FirstOrDefault(p => p.Id == idPatient));
			// Files are removed only when Captures is set; with null Captures the white pictures
			// are kept too, and only the list entry is removed.
			if (measure.Captures != null){
			foreach (var lacapture in measure.Captures)
			{
				try
				{
						if (lacapture.MediaFilename != null)
						{
							
							if (Device.RuntimePlatform == Device.Android) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.MediaFilename), StorageNameConst.Captures);	
							}

							if (Device.RuntimePlatform == Device.iOS) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.MediaFilename));
							}
						}
						if (lacapture.BoardFilename != null)
						{

							if (Device.RuntimePlatform == Device.Android) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.BoardFilename), StorageNameConst.Captures);	
							}

							if (Device.RuntimePlatform == Device.iOS) {
								await DependencyService.Get<StorageService> ().Delete (Path.GetFileName (lacapture.BoardFilename));
							}
						}

						if (Device.RuntimePlatform == Device.Android) {
							// This runs once per capture; after the first pass the file is gone
							// and Delete returns early because the file is missing.
							await DependencyService.Get<StorageService> ().Delete (measure.Id.ToString (), StorageNameConst.Captures);	
						}

						// The captures file is saved under "Captures" on every platform.
						if (Device.RuntimePlatform == Device.iOS) {
							await DependencyService.Get<StorageService> ().Delete (measure.Id.ToString (), StorageNameConst.Captures);
						}
				}
				catch (Exception)
				{

				}
			}
			// WhitePictureOne and WhitePictureTwo are used as file names in Captures as they
			// stand, without Path.GetFileName.
			if (measure.WhitePictureOne!=null)
			{
				await DependencyService.Get<StorageService>().Delete(measure.WhitePictureOne, StorageNameConst.Captures);
			}
			if (measure.WhitePictureTwo != null)
			{
				await DependencyService.Get<StorageService>().Delete(measure.WhitePictureTwo, StorageNameConst.Captures);
			}

			}
			// Removes every measure with this Id from the freshly loaded list.
			patients[index].Measures.RemoveAll(m => m.Id == measure.Id);
			App.CurrentContext.CurrentPatient = patients[index];

			try
			{
				await SavePatients(patients);
			}
			catch (Exception)
			{
				
			}
		}

		internal async Task Clear()
		{
			var patients = await GetPatients();
			// No patients file (or an empty one): nothing to clear.
			if (patients == null)
				return;

			// recupeère toutes les mesures de tous les malades.

			for (int i = 0; i < patients.Count;i++)
			{
				var patient = patients[i];
				if (patient.Measures != null)
				{
					foreach (var measure in patient.Measures)
					{
						// Each measure's captures are loaded from its own file to learn which
						// files to delete.
						var captures = await DependencyService.Get<StorageService>().LoadObject<List<Capture>>(measure.Id.ToString(), StorageNameConst.Captures);

						measure.Captures = captures;

						if (measure.Captures != null)
						{
							foreach (var lacapture in measure.Captures)
							{
								try
								{
									if (lacapture.MediaFilename != null)
									{
										// Unlike DeleteMeasure, there is no platform check: every
										// file is looked up in the Captures subfolder.
										await DependencyService.Get<StorageService>().Delete(Path.GetFileName(lacapture.MediaFilename), StorageNameConst.Captures);
									}
									if (lacapture.BoardFilename != null)
									{
										await DependencyService.Get<StorageService>().Delete(Path.GetFileName(lacapture.BoardFilename), StorageNameConst.Captures);
									}

									// Repeated for each capture; later calls find no file and
									// return early.
									await DependencyService.Get<StorageService>().Delete(measure.Id.ToString(), StorageNameConst.Captures);
								}
								catch (Exception)
								{

								}
							}
							// As in DeleteMeasure, white pictures are deleted only when a captures
							// file was found.
							if (measure.WhitePictureOne != null)
							{
								await DependencyService.Get<StorageService>().Delete(measure.WhitePictureOne, StorageNameConst.Captures);
							}
							if (measure.WhitePictureTwo != null)
							{
								await DependencyService.Get<StorageService>().Delete(measure.WhitePictureTwo, StorageNameConst.Captures);
							}
						}
					}
				}

			}

			// Emptying the list and saving it leaves an empty array, so later GetPatients calls
			// return an empty list instead of null.
			patients.Clear();
			await SavePatients(patients);
		}
	}
}
