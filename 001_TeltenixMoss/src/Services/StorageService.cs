/*
 * Stores text and JSON objects as files through PCLStorage, under the base folder given by
 * IFileService and optionally in a named subfolder below it. SaveObject and LoadObject wrap Save
 * and Load with Json.NET. Load turns any read failure into an empty string, which LoadObject turns
 * into default(T). Save, Load and Delete create the subfolder when it is missing, while Exists
 * only checks for it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Forms;
using Teltenix.Moss.Models;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Services.StorageService))]
namespace Teltenix.Moss.Services
{
	public class StorageService
	{
		/// <summary>
		/// Only SaveObject holds this lock, so its writes are serialized per instance; Save, Load,
		/// Exists and Delete called directly do not wait on it.
		/// </summary>
		readonly SemaphoreSlim semaLock = new SemaphoreSlim(1,1);

		public async Task<string> Save(string text, string fileName, string subFolderName = null)
		{
			var rootFolder = FileSystem.Current;
			var baseFolderPath = await DependencyService.Get<IFileService>().GetbaseFolderPath(true);
			var folder = await rootFolder.GetFolderFromPathAsync(baseFolderPath);
			if (!string.IsNullOrEmpty(subFolderName))
				folder = await folder.CreateFolderAsync(subFolderName, CreationCollisionOption.OpenIfExists);
			// ReplaceExisting overwrites a file of the same name, so each save stores the full
			// content rather than appending.
			var file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
			await file.WriteAllTextAsync(text);
			return file.Path;
		}

		public async Task<string> SaveObject<T>(T value, string fileName, string subFolderName = null) 
		{
			string resultat = string.Empty;

			try
			{
				await semaLock.WaitAsync();

				// A null value is written as the JSON text null, which LoadObject reads back as
				// default.
				var json = JsonConvert.SerializeObject(value);
				resultat = await Save(json, fileName, subFolderName);
			}
			finally { semaLock.Release(); }

			return resultat;
		}

		public async Task<T> LoadObject<T>(string fileName, string subFolderName = null) 
		{
			var json = await Load(fileName, subFolderName);
			// A missing file and a failed read both arrive here as an empty string and give
			// default, for example null for List<Patient>; malformed JSON is not caught here and
			// throws.
			if (!string.IsNullOrWhiteSpace(json))
				return JsonConvert.DeserializeObject<T>(json);
			return default(T);
		}

		public async Task<bool> Exists(string fileName, string subFolderName = null)
		{
			try
			{
				var rootFolder = FileSystem.Current;

				var baseFolderPath = await DependencyService.Get<IFileService>().GetbaseFolderPath(true);
				var folder = await rootFolder.GetFolderFromPathAsync(baseFolderPath);
				if (!string.IsNullOrEmpty(subFolderName))
				{
					// The subfolder is checked first so that this lookup does not create it.
					if(await folder.CheckExistsAsync(subFolderName) == ExistenceCheckResult.NotFound)
						return false;
					folder = await folder.CreateFolderAsync(subFolderName, CreationCollisionOption.OpenIfExists);
				}
				if (await folder.CheckExistsAsync(fileName) != ExistenceCheckResult.NotFound)
					return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		public async Task<string> Load(string fileName, string subFolderName = null)
		{
			try
			{
				IFileSystem fileSystem = FileSystem.Current;
				var baseFolderPath = await DependencyService.Get<IFileService>().GetbaseFolderPath(true);

				IFolder folder = await fileSystem.GetFolderFromPathAsync(baseFolderPath);

				if (!string.IsNullOrEmpty(subFolderName))
					folder = await folder.CreateFolderAsync(subFolderName, CreationCollisionOption.OpenIfExists);

				IFile file = await folder.GetFileAsync(fileName);

				return await file.ReadAllTextAsync();
			}
			catch (Exception)
			{
				// Any failure, including a missing file, is read as empty text.
				return string.Empty;
			}
		}

		public async Task Delete(string fileName, string subFolderName = null)
		{

			var rootFolder = FileSystem.Current;
			var baseFolderPath = await DependencyService.Get<IFileService>().GetbaseFolderPath(true);

			var folder = await rootFolder.GetFolderFromPathAsync(baseFolderPath);
			if (!string.IsNullOrEmpty(subFolderName))
				folder = await folder.CreateFolderAsync(subFolderName, CreationCollisionOption.OpenIfExists);

			// Deleting a missing file does nothing, so callers can delete the same name
			// repeatedly.
			if (await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.NotFound)
				return;

			var file = await folder.GetFileAsync(fileName);

			await file.DeleteAsync();
		}
	}
}
