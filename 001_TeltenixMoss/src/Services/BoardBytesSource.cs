/*
 * Keeps a list of Frame objects and a cursor into it, CurrentPosition, and reads, overwrites or
 * zeroes the frame the cursor points at. CurrentFrame adds a first empty Frame when the list is
 * empty, and the other members go through it. ResizeBilinearGray2D is static and separate: it
 * enlarges any byte grid by whole factors with bilinear interpolation.
 */
using System.Collections.Generic;
using Teltenix.Moss.Models;

namespace Teltenix.Moss.Services
{
	public class BoardBytesSource
	{
        public List<Frame> Frames = new List<Frame>();
	    public int CurrentPosition;

        /// <summary>
        /// A position below zero, or at or past the count, yields null.
        /// </summary>
        public Frame CurrentFrame
	    {
	        get
	        {
                if(Frames.Count==0)
                {
                    Frames.Add(new Frame());
                }
                if (CurrentPosition >= 0 && Frames.Count > CurrentPosition)
	                return Frames[CurrentPosition];
	            return null;
	        }
	    }

        public int FramesCount
        {
            get
            {
                if (Frames != null)
                    return Frames.Count;
                return 0;
            }
        }

        public byte[,] GetBytesFromCurrentFrame()
	    {
            return CurrentFrame.Data;
        }

        //Remplacer les bytes des frames avec ceux dans le tableau
        public void SetBytesOfCurrentFrame(byte[,] array)
        {
            // array must cover at least NbLigne by NbCol cells.
            for (int i = 0; i < CurrentFrame.NbLigne; i++)
                for (int j = 0; j < CurrentFrame.NbCol; j++)
                    CurrentFrame.Data[i, j] = array[i, j];
        }

        //Effacer les bytes de la frame actuelle
        public void ClearCurrentFrame()
	    {
            for(int i=0;i<CurrentFrame.NbLigne;i++)
                for(int j=0;j<CurrentFrame.NbCol;j++)
                    CurrentFrame.Data[i,j] = 0;

            // Only the peak, its position, the centres of gravity and Average are reset; sums and
            // surfaces keep their values.
            CurrentFrame.MaxValue = 0;
            CurrentFrame.MaxX = 0;
            CurrentFrame.MaxY = 0;

            CurrentFrame.CGX = 0;
            CurrentFrame.CGY = 0;
            CurrentFrame.CGLeftX = 0;
            CurrentFrame.CGLeftY = 0;
            CurrentFrame.CGRightX = 0;
            CurrentFrame.CGRightY = 0;
            CurrentFrame.Average = 0;
        }


        //Agrandir la Taille de la Frame (x fois et y fois)
        public static byte[,] ResizeBilinearGray2D(byte[,] pixels, int coefmultipliX, int coefmultipliY)
        {
            int w = pixels.GetLength(0);
            int h = pixels.GetLength(1);

            var w2 = w * coefmultipliX;
            var h2 = h * coefmultipliY;
            var b = new byte[w2, h2];
            int a, c, d, x, y, gray;
            // Each output index maps back onto the source at a point below w-1, which keeps x+1 in
            // range when w is at least 2. Example: w 3 and factor 2 give w2 6 and x_ratio 1/3; j 4
            // maps to 1.333, so x is 1 and x_diff 0.333.
            float x_ratio = ((float)(w - 1)) / w2;
            float y_ratio = ((float)(h - 1)) / h2;
            for (int i = 0; i < h2; i++)
            {
                for (int j = 0; j < w2; j++)
                {
                    x = (int)(x_ratio * j);
                    y = (int)(y_ratio * i);
                    float x_diff = (x_ratio * j) - x;
                    float y_diff = (y_ratio * i) - y;
                    int a1 = pixels[x, y];


                    a = pixels[x + 1, y];
                    c = pixels[x, y + 1];
                    d = pixels[x + 1, y + 1];

                    // Yb = Ab(1-w)(1-h) + Bb(w)(1-h) + Cb(h)(1-w) + Db(wh)
                    gray = (int)(a1 * (1 - x_diff) * (1 - y_diff) + a * (x_diff) * (1 - y_diff) +
                                   c * (y_diff) * (1 - x_diff) + d * (x_diff * y_diff));

                    // The four weights add to 1, so gray stays within 0..255; the fractional part
                    // is truncated.
                    b[j, i] = (byte)gray;
                }
            }
            return b;
        }
    }
}
