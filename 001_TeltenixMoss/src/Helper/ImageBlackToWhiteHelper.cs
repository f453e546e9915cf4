/*
 * Makes a copy of a measure's board image with near-black pixels turned white, saves it as a new
 * JPEG in the illustrations folder and records its path on the measure.
 * ComputeWhitePictureAndSaveMeasure drives the work: it calls CreateSkiaNegativeImage for the
 * first capture, and for the second as well on dynamic measures, then stores the measure through
 * PatientService. IsBlack makes the per-pixel decision against the BlackValue threshold.
 */
using SkiaSharp;
using System;
using System.IO;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Teltenix.Moss.Helper
{
    public static class ImageBlackToWhiteHelper
    {
        /// <summary>
        /// Exclusive per-channel limit: a pixel counts as black when red, green and blue are all
        /// below 10.
        /// </summary>
        public const int BlackValue = 10;
        public static async Task ComputeWhitePictureAndSaveMeasure(Guid patientId, Measure measure)
        {
            // Runs only while WhitePictureOne is empty, so a measure already processed is not
            // redone; Captures must hold at least one capture.
            if (string.IsNullOrEmpty(measure.WhitePictureOne))
            {
                var firstImg = await CreateSkiaNegativeImage(measure.Captures[0]);
                // An empty path means the board file was not found, and the property keeps its old
                // value.
                if (firstImg != "")
                    measure.WhitePictureOne = firstImg;
                if ((measure.Type == MeasureType.Dynamic) && (measure.Captures.Count >= 2))
                {
                    var secondImg = await CreateSkiaNegativeImage(measure.Captures[1]);
                    if (secondImg != "")
                        measure.WhitePictureTwo = secondImg;
                }
                // The measure is saved even when no picture was produced.
                await
                    DependencyService.Get<PatientService>()
                        .UpdateMeasure(patientId, measure);
            }
        }

        private static async Task<string> CreateSkiaNegativeImage(Capture capture)
        {
            var rootFolder = PCLStorage.FileSystem.Current;
            var directory = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            var folder = await rootFolder.GetFolderFromPathAsync(directory);
            string negativeFilePath = "";
            var filepath = Path.Combine(folder.Path, capture.BoardFilename);
            if (await DependencyService.Get<IFileService>().fileexist(filepath))
            {
                using (var filestream = new SKFileStream(filepath))
                {
                    using var sourceBitmap = SKBitmap.Decode(filestream);
                    var negativeFileName = "Picture" + Guid.NewGuid() + ".jpg";
                    negativeFilePath = Path.Combine(folder.Path, negativeFileName);
                    using SKBitmap negativeBitmap = sourceBitmap.Copy();
                    for (var x = 0; x < sourceBitmap.Width; x++)
                    {
                        for (var y = 0; y < sourceBitmap.Height; y++)
                        {
                            if (IsBlack(sourceBitmap, x, y))
                                negativeBitmap.SetPixel(x, y, SKColors.White);
                        }
                    }
                    var negativeFile = await folder.CreateFileAsync(negativeFilePath, PCLStorage.CreationCollisionOption.ReplaceExisting);
                    using (var stream = await negativeFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                    {
                        using var negativeImage = SKImage.FromBitmap(negativeBitmap);
                        using var data = negativeImage.Encode(SKEncodedImageFormat.Jpeg, 100);
                        data.SaveTo(stream);
                    }
                }              
            }
            return negativeFilePath;
        }

        private static bool IsBlack(SKBitmap bitmap, int x, int y)
        {
            SKColor color = bitmap.GetPixel(x, y);
            // Example: (9, 9, 9) is black, while (10, 0, 0) is not.
            return (color == SKColors.Black || ((color.Red < BlackValue) && (color.Green < BlackValue) && (color.Blue < BlackValue)));
        }
    }
}
