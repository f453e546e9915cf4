using System.Collections.Generic;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Xunit;

namespace Teltenix.Moss.Tests
{
    /// <summary>The plate and patient that Frame and FrameService read from App.CurrentContext.</summary>
    internal static class TestPlate
    {
        public static void Use(int rows, int cols, int weight = 70)
        {
            App.CurrentContext.CurrentPlateSettings = new PlateSettings { NbLigne = rows, NbCol = cols, PlateType = 19 };
            App.CurrentContext.CurrentPatient = new Patient { Weight = weight };
        }

        /// <summary>A 0x0F plate message: 3 bytes, then xmin ymin width height, then the values.</summary>
        public static byte[] Message(int xmin, int ymin, int width, int height, params byte[] values)
        {
            var bytes = new byte[7 + values.Length];
            bytes[0] = 0x0F;
            bytes[3] = (byte)xmin; bytes[4] = (byte)ymin; bytes[5] = (byte)width; bytes[6] = (byte)height;
            values.CopyTo(bytes, 7);
            return bytes;
        }

        public static byte[,] Grid(int rows, int cols, params (int r, int c, byte v)[] cells)
        {
            var g = new byte[rows, cols];
            foreach (var (r, c, v) in cells) g[r, c] = v;
            return g;
        }
    }

    public class FrameServiceTests
    {
        [Fact]
        public void Decode_FillsTheWindowRowByRow_StoresFF_AsZero_AndSkipsCellsOffThePlate()
        {
            TestPlate.Use(4, 4);
            // Rows 1..2, columns 2..4 on a 4x4 plate: column 4 is off the plate but its byte (99) is still consumed.
            var msg = TestPlate.Message(1, 2, 2, 3, 5, 255, 99, 7, 9, 99, 0xFF);

            var f = FrameService.CreateFrame(msg, isrealtime: false);

            Assert.Equal(TestPlate.Grid(4, 4, (1, 2, 5), (1, 3, 0), (2, 2, 7), (2, 3, 9)), f.Data);
            // Not real time: the raw peak of the stored cells only (the 255 and the off-plate 99 do not count).
            Assert.Equal(9, f.MaxValue);
        }

        [Fact]
        public void Decode_ShortOrTruncatedMessage_LeavesTheMissingCellsAtZero()
        {
            TestPlate.Use(4, 4);

            var empty = FrameService.CreateFrame(new byte[] { 0x0F, 0, 0 }, isrealtime: false);
            var truncated = FrameService.CreateFrame(TestPlate.Message(0, 0, 2, 2, 8, 6), isrealtime: false);

            Assert.Equal(new byte[4, 4], empty.Data);
            Assert.Equal(TestPlate.Grid(4, 4, (0, 0, 8), (0, 1, 6)), truncated.Data);
        }

        [Theory]
        [InlineData(90, 0, 0)]   // a quarter turn to the left: the top-right cell goes top-left
        [InlineData(-90, 3, 3)]  // a quarter turn to the right: the top-right cell goes bottom-right
        public void Rotation_TurnsTheGrid(int rotation, int row, int col)
        {
            TestPlate.Use(4, 4);

            var f = FrameService.CreateFrame(TestPlate.Message(0, 3, 1, 1, 5), rotation, isrealtime: false);

            Assert.Equal(TestPlate.Grid(4, 4, (row, col, 5)), f.Data);
        }

        [Fact]
        public void RealTime_ScalesTheFrameToItsOwnPeak_OtherwiseKeepsRawValues()
        {
            TestPlate.Use(4, 4);
            var msg = TestPlate.Message(0, 0, 1, 3, 100, 20, 40);

            var live = FrameService.CreateFrame(msg);
            var raw = FrameService.CreateFrame(msg, isrealtime: false);

            Assert.Equal(TestPlate.Grid(4, 4, (0, 0, 255), (0, 1, 51), (0, 2, 102)), live.Data);
            Assert.Equal(TestPlate.Grid(4, 4, (0, 0, 100), (0, 1, 20), (0, 2, 40)), raw.Data);
            Assert.Equal(100, raw.MaxValue);
            // The scaled peak (255) is the frame's peak, at its own cell.
            var peak = FrameService.CreateFrame(TestPlate.Message(1, 0, 1, 3, 20, 100, 40));
            Assert.Equal((255, 1, 1), (peak.MaxValue, peak.MaxX, peak.MaxY));
        }

        [Fact]
        public void Compute_SplitsLeftAndRight_AndGivesSurfacesCentresAndShares()
        {
            // 4 rows x 6 columns, DimCap 1, 70 kg. Left is a 1-based column up to 6/2 = 3.
            TestPlate.Use(4, 6, weight: 70);
            var f = new Frame();
            for (int r = 0; r < 4; r++)
            {
                f.Data[r, 0] = 20; // column 1: left foot, sum 80
                f.Data[r, 3] = 60; // column 4: right foot, sum 240
            }
            f.Data[0, 5] = 10;     // at the threshold (10): left out of everything

            FrameService.ComputeFrame(f);

            Assert.Equal((320, 80, 240), (f.somme, f.sommeLeft, f.sommeRight));
            Assert.Equal((8, 4, 4), (f.Surface, f.SurfaceLeft, f.SurfaceRight));
            Assert.Equal((20d, 60d), (f.MaxLeft, f.MaxRight));
            // Centres are 1-based positions plus one: column 1 -> 2, column 4 -> 5, rows 1..4 -> 3.5.
            Assert.Equal((2d, 3.5), (f.CGLeftX, f.CGLeftY));
            Assert.Equal((5d, 3.5), (f.CGRightX, f.CGRightY));
            Assert.Equal((4.25, 3.5), (f.CGX, f.CGY)); // (80*1 + 240*4)/320 + 1
            Assert.Equal((25d, 75d), (f.RatioWeightLeft, f.RatioWeightRight));
            // Share of weight per area: 70*80/320 = 17.5 kg over 4 cells -> 4375; 52.5 kg over 4 -> 13125.
            Assert.Equal((4375d, 13125d), (f.AverageLeft, f.AverageRight));
            Assert.Equal(40, f.AverageGraph); // 320 over 8 cells
        }

        [Fact]
        public void Compute_FewerThanFourContactCells_GivesCentresButNoSurface()
        {
            TestPlate.Use(4, 6);
            var f = new Frame();
            f.Data[0, 0] = f.Data[1, 0] = f.Data[2, 0] = 20;

            FrameService.ComputeFrame(f);

            Assert.Equal((2d, 3d), (f.CGLeftX, f.CGLeftY));
            Assert.Equal((0, 0, 0d), (f.Surface, f.SurfaceLeft, f.RatioWeightLeft));
        }

        [Fact]
        public void UltimateFrame_UsesOneSharedPeak_KeepsEachCellsHighest_AndScalesByTheHeaviestFrame()
        {
            TestPlate.Use(4, 6, weight: 70);
            // Frame A: left foot (column 1) at 34; frame B: right foot (column 4) at 85, the shared peak.
            var frames = new List<Frame>
            {
                FrameService.CreateFrame(TestPlate.Message(0, 0, 4, 1, 34, 34, 34, 34), isrealtime: false),
                FrameService.CreateFrame(TestPlate.Message(0, 3, 4, 1, 85, 85, 85, 85), isrealtime: false),
            };

            var u = FrameService.CreateUltimateFrame(frames);

            // Both frames are scaled by 255/85 = 3 (A does not reach 255) and replaced in the list.
            Assert.Equal(102, frames[0].Data[2, 0]);
            Assert.Equal(255, frames[1].Data[2, 3]);
            for (int r = 0; r < 4; r++)
            {
                Assert.Equal(102, u.Data[r, 0]);
                Assert.Equal(255, u.Data[r, 3]);
            }
            Assert.Equal(408 + 1020, u.somme);
            // Average is the weight over the contact area (70000 g / 4 cells = 17500); A weighs 408 against the
            // heaviest 1020, so its Average is scaled by 0.4; B keeps its own.
            Assert.Equal(7000d, frames[0].Average);
            Assert.Equal(17500d, frames[1].Average);
            Assert.Equal((255, 102), (u.MaxAverageGraph, u.MinAverageGraph));
            Assert.Equal((2d, 5d), (u.CGLeftX, u.CGRightX));
            Assert.Equal((29d, 71d), (u.RatioWeightLeft, u.RatioWeightRight)); // 408 and 1020 of 1428
            // 70 kg * 408/1428 = 20 kg over 4 cells; 50 kg over 4 cells (each side's heaviest frame is the summary's own sum).
            Assert.Equal((5000d, 12500d), (u.AverageLeft, u.AverageRight));
        }
    }
}
