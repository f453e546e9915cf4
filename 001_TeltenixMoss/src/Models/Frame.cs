/*
 * One frame of a capture: a byte grid sized from the current plate settings, plus values named for
 * maxima, centres of gravity, averages, surfaces and sums, split left and right.
 */
namespace Teltenix.Moss.Models
{
    public class Frame
    {
        public byte[,] Data;
        public byte MaxValue;
        public int MaxX;
        public int MaxY;
        public double CGX;
        public double CGY;
        public double CGLeftX;
        public double CGLeftY;
        public double CGRightX;
        public double CGRightY;

        public double Average { get; set; }
        public int AverageGraph { get; set; }
        public double AverageRight { get; set; }
        public double AverageLeft { get; set; }
        public int MaxAverageGraph { get; set; }
        public int MinAverageGraph { get; set; }
        public double MaxLeft { get; set; }
        public int MaxLpress { get; set; }
        public double MaxRight { get; set; }
        public int MaxRpress { get; set; }
        public int Surface { get; set; }
        public int SurfaceRight { get; set; }
        public int SurfaceLeft { get; set; }
        public double RatioWeight { get; set; }
        public double RatioWeightLeft { get; set; }
        public double RatioWeightRight { get; set; }
        public int somme { get; set; }
        public int sommeLeft { get; set; }
        public int sommeRight { get; set; }
        public byte Min { get; set; }

        /// <summary>
        /// The 48 defaults are always replaced by the constructor.
        /// </summary>
        public int NbLigne = 48;
        public int NbCol = 48;

        public Frame()
        {
            // App.CurrentContext and its CurrentPlateSettings must be set before any Frame is
            // built; with PlateSettings defaults the grid is 40 by 40.
            NbLigne = App.CurrentContext.CurrentPlateSettings.NbLigne;
            NbCol = App.CurrentContext.CurrentPlateSettings.NbCol;
            // Indexed [row, column]; a new grid is all zeros.
            Data = new byte[NbLigne, NbCol];
        }
    }
}
