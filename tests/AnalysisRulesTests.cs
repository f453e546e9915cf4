/*
 * Checks the rules under the analysis jobs directly: the palette bands and colours of
 * BoardPreviewBase, posturo paths with a gap, the white picture made from a board file, the fit
 * and zoom of ImagePreview, and the carousel's position clamp. The palette, path and carousel
 * tests build their objects directly and set App.CurrentContext or a test plate themselves. The
 * white-picture and preview tests start a full run through AnalysisJobTests.Start and write their
 * own PNG files into the illustrations folder. The white-picture test stores its measures through
 * AnalysisJobTests.AddMeasure first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.MeasureCarousel;
using Xamarin.Forms;
using Xunit;

namespace Teltenix.Moss.Tests
{
    /// <summary>The rules under the analysis jobs: the board palette, the white picture, the carousel's position.</summary>
    public class AnalysisRulesTests
    {
        /// <summary>
        /// 0, 5 and 6 map to themselves; the pairs 85/86, 95/96, 110/111, 130/131, 165/166, 200/201
        /// and 215/216 check that the index steps by one across each band edge, up to 255 giving
        /// 100.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(5, 5)]
        [InlineData(6, 6)]
        [InlineData(50, 28)]
        [InlineData(85, 45)]
        [InlineData(86, 46)]
        [InlineData(95, 55)]
        [InlineData(96, 56)]
        [InlineData(110, 60)]
        [InlineData(111, 61)]
        [InlineData(130, 65)]
        [InlineData(131, 66)]
        [InlineData(165, 75)]
        [InlineData(166, 76)]
        [InlineData(200, 85)]
        [InlineData(201, 86)]
        [InlineData(215, 90)]
        [InlineData(216, 91)]
        [InlineData(255, 100)]
        public void PaletteIndex_BandsOfTheBoardPreview(int value, int index)
        {
            Assert.Equal(index, new BoardPreviewBase().GetIndexPalette((byte)value));
        }

        [Fact]
        public void PaletteIndex_RisesByAtMostOneSlot_AndEveryDrawnValueHasAColour()
        {
            var board = new BoardPreviewBase();
            // One index for every byte value 0 to 255.
            var indexes = Enumerable.Range(0, 256).Select(v => (int)board.GetIndexPalette((byte)v)).ToList();
            // Consecutive indexes differ by 0 or 1, so the index never falls and skips no palette
            // slot.
            Assert.All(indexes.Zip(indexes.Skip(1)), p => Assert.InRange(p.Second - p.First, 0, 1));
            // The board draws values above its threshold as value - threshold, so 1..255: each gets an opaque colour.
            Assert.All(Enumerable.Range(1, 255), v => Assert.Equal(255, board.DefineColorMeth2(v).Alpha));
        }

        [Fact]
        public void PosturoPaths_BreakAtAMissingFrame()
        {
            // An 8×8 plate, inside which (6, 6) is a valid point for every centre of gravity.
            TestPlate.Use(8, 8);
            App.CurrentContext.CurrentSoftSettings = new SoftSettings();
            Teltenix.Moss.Models.Frame Centred() => new Teltenix.Moss.Models.Frame { CGX = 6, CGY = 6, CGLeftX = 6, CGLeftY = 6, CGRightX = 6, CGRightY = 6 };
            var board = new BoardPreviewBase { MeasureType = MeasureType.Posturo };
            // The null third frame breaks the path; with no asserts, the test passes when painting
            // across the gap throws nothing.
            board.Source = new BoardBytesSource { Frames = new List<Teltenix.Moss.Models.Frame> { Centred(), Centred(), null, Centred(), Centred() } };

            board.Layout(new Rectangle(0, 0, 100, 100)); // paints every path
            // Position 4 lies after the gap, so both path pieces are painted.
            board.Source.CurrentPosition = 4;
            board.InvalidateSurface(); // paints the paths up to the replayed frame
        }

        [Fact]
        public async Task WhitePicture_TurnsOnlyPixelsBlackOnAllChannelsWhite_OnceAMeasure()
        {
            await using var app = await AnalysisJobTests.Start();
            var patient = await AnalysisJobTests.ListedPatient(app);
            // The board file is written here under a bare name, the form BoardFilename holds.
            var folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            // Blocks of 16×16: black, all channels 9, red 10, blue 10, a heat colour. Stored lossless.
            var colours = new[] { new SKColor(0, 0, 0), new SKColor(9, 9, 9), new SKColor(10, 0, 0), new SKColor(0, 0, 10), new SKColor(230, 40, 20) };
            // An 80×16 bitmap, one 16×16 block per colour.
            using (var board = new SKBitmap(16 * colours.Length, 16))
            {
                using (var canvas = new SKCanvas(board))
                    for (int i = 0; i < colours.Length; i++)
                        canvas.DrawRect(16 * i, 0, 16, 16, new SKPaint { Color = colours[i] });
                // PNG keeps exact channel values, which the test needs because 9 and 10 sit on
                // either side of the rule it checks.
                using (var png = board.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(Path.Combine(folder, "Board-blocks.png"), png.ToArray());
            }
            var measure = new Measure { Id = Guid.NewGuid(), Type = MeasureType.Static, Date = DateTime.Now, Captures = new List<Capture> { new Capture { BoardFilename = "Board-blocks.png", Frames = new List<Teltenix.Moss.Models.Frame>() } } };
            // Dated a day earlier; its first capture names a file that is never written.
            var missing = new Measure { Id = Guid.NewGuid(), Type = MeasureType.Dynamic, Date = DateTime.Now.AddDays(-1), Captures = new List<Capture> { new Capture { BoardFilename = "Board-gone.jpg" }, new Capture { BoardFilename = "Board-blocks.png" } } };
            await AnalysisJobTests.AddMeasure(patient, measure);
            await AnalysisJobTests.AddMeasure(patient, missing);

            await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(patient.Id, measure);
            var white = measure.WhitePictureOne;
            // The second call must keep the first file name rather than make a new picture.
            await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(patient.Id, measure); // already made: kept

            Assert.Equal(white, measure.WhitePictureOne);
            // The same name is saved with the stored measure.
            Assert.Equal(white, app.Read<List<Patient>>(StorageNameConst.Patients)[0].Measures.Single(m => m.Id == measure.Id).WhitePictureOne);
            using (var picture = SKBitmap.Decode(white))
            {
                // Samples the block centres at x = 8, 24, 40, 56, 72 and y = 8, away from the
                // block edges.
                var centres = Enumerable.Range(0, colours.Length).Select(i => picture.GetPixel(16 * i + 8, 8)).ToList();
                // Black and the all-9 grey both turn near white.
                Assert.All(centres.Take(2), c => Assert.True(c.Red > 245 && c.Green > 245 && c.Blue > 245, c.ToString()));
                // Red 10, blue 10 and the heat colour are not whitened; green below 60 rules out
                // white.
                Assert.All(centres.Skip(2), c => Assert.True(c.Red < 250 && c.Blue < 250 && c.Green < 60, c.ToString()));
            }
            // A dynamic measure whose left board file is gone: no first picture, the right foot's is still made.
            await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(patient.Id, missing);
            Assert.Null(missing.WhitePictureOne);
            Assert.True(File.Exists(missing.WhitePictureTwo));
        }

        [Fact]
        public async Task ImagePreview_FitsTheImage_ShowsANewFile_AndZoomsAroundTheFingers()
        {
            await using var app = await AnalysisJobTests.Start();
            var folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            // Writes a PNG whose left half is one colour and right half another.
            void Picture(string name, int width, int height, SKColor left, SKColor right)
            {
                using var bitmap = new SKBitmap(width, height);
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(left);
                    canvas.DrawRect(width / 2, 0, width / 2, height, new SKPaint { Color = right });
                }
                using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(Path.Combine(folder, name), png.ToArray());
            }
            // Reads the given pixels during a paint triggered by InvalidateSurface; stays null if
            // no paint happens.
            SKColor[] Shown(ImagePreview view, params (int x, int y)[] points)
            {
                SKColor[] colours = null;
                EventHandler<SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs> read = (s, e) =>
                {
                    using var image = e.Surface.Snapshot();
                    using var bitmap = SKBitmap.FromImage(image);
                    colours = points.Select(p => bitmap.GetPixel(p.x, p.y)).ToArray();
                };
                view.PaintSurface += read;
                view.InvalidateSurface();
                view.PaintSurface -= read;
                return colours;
            }
            Picture("wide.png", 200, 100, SKColors.Red, SKColors.Blue);
            Picture("wide-new.png", 200, 100, SKColors.Lime, SKColors.Yellow);
            Picture("tall.png", 600, 800, SKColors.Lime, SKColors.Yellow);

            await app.Main(() =>
            {
                var view = new ImagePreview { Filename = "wide.png" };
                // 1000×500 has the image's 2:1 aspect, so the image fills the canvas, and the two
                // corners sample its left and right halves.
                view.Layout(new Rectangle(0, 0, 1000, 500)); // the canvas's aspect: filled
                Assert.Equal(new[] { SKColors.Red, SKColors.Blue }, Shown(view, (10, 10), (990, 490)));
                // Setting a new Filename must show the new file's pixels.
                view.Filename = "wide-new.png";
                Assert.Equal(new[] { SKColors.Lime, SKColors.Yellow }, Shown(view, (10, 10), (990, 490)));
                var pinch = view.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
                pinch.SendPinchStarted(view, new Point(0.5, 0.5));
                pinch.SendPinch(view, 2, new Point(0.5, 0.5)); // twice the size around the middle: the halves still meet there
                pinch.SendPinchEnded(view);
                // x 450 and 550 lie on either side of the middle at x 500, which stays where the
                // halves meet.
                Assert.Equal(new[] { SKColors.Lime, SKColors.Yellow }, Shown(view, (450, 250), (550, 250)));

                var narrow = new ImagePreview { Filename = "tall.png" };
                // Scale is min(300/600, 1000/800) = 0.5, so the image is 300×400 and spans y 300
                // to 700.
                narrow.Layout(new Rectangle(0, 0, 300, 1000)); // too wide at full height: 300×400, centred
                // y 250 and 750 fall outside the image and stay empty; at y 350 and 650, x 10 is
                // in the lime half and x 290 in the yellow half.
                Assert.Equal(new[] { SKColors.Empty, SKColors.Lime, SKColors.Yellow, SKColors.Empty }, Shown(narrow, (150, 250), (10, 350), (290, 650), (150, 750)));
            });
        }

        [Fact]
        public void CarouselPosition_IsClampedToTheLastMeasure_WhichBecomesCurrentAndTheOnlyActivePage()
        {
            var measures = Enumerable.Range(0, 3).Select(i => new Measure { Id = Guid.NewGuid() }).ToList();
            // The current patient's measures give the carousel the Measure that each position maps
            // to.
            App.CurrentContext = new Context { CurrentPatient = new Patient { Measures = measures } };
            var pages = measures.Select(m => new Page()).ToList();
            var vm = new MeasureCarouselViewModel();

            vm.Position = 5; // no pages yet: kept as is
            Assert.Equal(5, vm.Position);
            Assert.Null(App.CurrentContext.CurrentMeasure);

            // Three pages matching the three measures.
            vm.Measures = pages.Cast<object>().ToList();
            vm.Position = 1;
            Assert.Equal((1, measures[1]), (vm.Position, App.CurrentContext.CurrentMeasure));
            // 7 is past the last page, so it is clamped to 2, which selects measures[2].
            vm.Position = 7;
            Assert.Equal((2, measures[2]), (vm.Position, App.CurrentContext.CurrentMeasure));
            // Page 1 appeared at position 1 and disappeared when the position moved to 2; page 0
            // never appeared.
            Assert.Equal(new[] { false, false, true }, pages.Select(p => p.Active));
        }

        /// <summary>A carousel page that records whether the carousel made it the active (appearing) one.</summary>
        class Page : ViewModelExtended
        {
            /// <summary>
            /// Set by OnAppearing and cleared by OnDisappearing.
            /// </summary>
            public bool Active;
            public override void OnAppearing() => Active = true;
            public override void OnDisappearing() => Active = false;
        }
    }
}
