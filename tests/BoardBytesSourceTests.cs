using Teltenix.Moss.Services;
using Xunit;

namespace Teltenix.Moss.Tests
{
    public class BoardBytesSourceTests
    {
        [Fact]
        public void ResizeBilinear_ScalesEachAxisByItsOwnFactor_AndInterpolatesBetweenNeighbours()
        {
            // A plane rising by 100 along the first axis and by 40 along the second.
            var pixels = new byte[,] { { 0, 40 }, { 100, 140 } };

            var b = BoardBytesSource.ResizeBilinearGray2D(pixels, 2, 1);

            // 2x2 by (2, 1) gives 4x2. Steps are (w-1)/w2 = 1/4 and 1/2 of a source cell, so the last
            // output cell stops short of the far edge: 25*j along the first axis, +20 on the second.
            Assert.Equal(new byte[,] { { 0, 20 }, { 25, 45 }, { 50, 70 }, { 75, 95 } }, b);
        }

        [Fact]
        public void ClearCurrentFrame_ZeroesOnlyTheCurrentFrame()
        {
            TestPlate.Use(4, 4);
            var source = new BoardBytesSource();
            var other = source.CurrentFrame; // position 0
            other.Data[1, 1] = 9;
            source.Frames.Add(new Models.Frame());
            source.CurrentPosition = 1;
            var f = source.CurrentFrame;
            f.Data[0, 0] = f.Data[3, 3] = 200;
            f.MaxValue = 200; f.MaxX = 3; f.MaxY = 3;
            f.CGX = f.CGY = f.CGLeftX = f.CGLeftY = f.CGRightX = f.CGRightY = 2.5;
            f.Average = 40;

            source.ClearCurrentFrame();

            Assert.Equal(new byte[4, 4], f.Data);
            Assert.Equal((0, 0, 0), (f.MaxValue, f.MaxX, f.MaxY));
            Assert.Equal((0d, 0d, 0d, 0d, 0d, 0d, 0d), (f.CGX, f.CGY, f.CGLeftX, f.CGLeftY, f.CGRightX, f.CGRightY, f.Average));
            Assert.Equal(9, other.Data[1, 1]);
        }

        [Fact]
        public void CurrentFrame_OnAnEmptyList_AddsOneBlankFrame_OutOfRangeGivesNull()
        {
            TestPlate.Use(3, 5);
            var source = new BoardBytesSource();

            var first = source.CurrentFrame;

            Assert.NotNull(first);
            Assert.Equal(new byte[3, 5], first.Data);
            Assert.Same(first, source.CurrentFrame); // no second frame is added
            Assert.Equal(1, source.FramesCount);
            source.CurrentPosition = 1;
            Assert.Null(source.CurrentFrame);
        }
    }
}
