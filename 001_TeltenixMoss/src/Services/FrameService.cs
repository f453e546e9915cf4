/*
 * Turns a raw packet from the pressure plate into a Frame grid and derives its statistics.
 * CreateFrame copies a rectangular window of cell values into a grid sized by the current plate
 * settings and may rotate it. It then either calibrates and computes the frame at once or records
 * only its raw peak. CalibrateFrame stretches values so a chosen peak maps to 255. ComputeFrame
 * fills in peak, minimum, centres of gravity, surfaces and pressure figures from the patient's
 * weight. CreateUltimateFrame calibrates a set of frames against their shared peak, rescales their
 * figures by each frame's share of the heaviest total, and merges them into one frame holding each
 * cell's highest value.
 */
using System;
using System.Collections.Generic;
using Teltenix.Moss.Models;

namespace Teltenix.Moss.Services
{
    /// <summary>
    /// Working totals live in static fields shared by every call, so every pass over them holds the
    /// decode lock. ComputeFrame resets the sums, the peak and the minimum at its start.
    /// </summary>
    public class FrameService
    {
        /// <summary>
        /// Highest value found by the latest CalibrateFrame or ComputeFrame call.
        /// </summary>
        private static byte byteMax = 0;
        /// <summary>
        /// 254 stays as the minimum when no cell exceeds SeuilMin, so such a frame reports Min 254.
        /// </summary>
        private static byte byteMin = 254;
        /// <summary>
        /// Recomputed by every ComputeFrame call as half of NbCol.
        /// </summary>
        private static int separationCentre = 24;

        private static int surface = 0;

        private static int surfaceRight = 0;

        private static int surfaceLeft = 0;

        private static int somme = 0;

        /// <summary>
        /// pici and pili are value-weighted sums of the 1-based column and row indexes; the Left
        /// and Right variants cover each half.
        /// </summary>
        private static double pici = 0;

        private static double pili = 0;

        private static int sommeLeft = 0;
        private static double piciLeft = 0;

        private static double piliLeft = 0;


        private static int sommeRight = 0;
        private static double piciRight = 0;

        private static double piliRight = 0;
        /// <summary>
        /// Cells at or below this value are left out of sums, surfaces and the minimum.
        /// </summary>
        private const byte SeuilMin = 10;
        private const int CoefMetric = 1;
        private static object decodeLock = new object();

        //Créer une frame à partir d'un tableau de bytes
        public static Frame CreateFrame(byte[] bytes, int rotation = 0    /*   en degre    */, bool isrealtime =true)    //isrealtime --> onecomputed
        {
            Frame frame = new Frame();


            // The grid size comes from the plate settings, not from the packet.
            var frameresult = new byte[App.CurrentContext.CurrentPlateSettings.NbLigne, App.CurrentContext.CurrentPlateSettings.NbCol];
            frame.Data = frameresult;

            // Cell values start at index 7, after the header.
            int cpt = 7;



            int xmin = 0;
            int ymin = 0;

            int xmax = 0;
            int ymax = 0;

            // bytes[3] and bytes[4] give the window's start in the first and second dimension of
            // Data, and bytes[5] and bytes[6] give its extent in each. Example: 2, 5, 3, 4 cover
            // indexes 2..4 and 5..8, so twelve cells are read from bytes[7] to bytes[18]. A packet
            // shorter than 7 bytes leaves the window empty and the frame all zeros.
            if (bytes.Length >= cpt)
            {
                xmin = bytes[3];
                ymin = bytes[4];

                xmax = bytes[3] + bytes[5];
                ymax = bytes[4] + bytes[6];
            }

            int nbLigne = frameresult.GetLength(0);
            int nbCol = frameresult.GetLength(1);

            byte rawPeak = 0;
            lock (decodeLock)
            {
                // The second index varies fastest. Cells outside the grid are skipped but still
                // consume a byte, so later values stay aligned. Once the packet runs out, the
                // remaining cells keep 0.
                for (int i = xmin; i < xmax; i++)
                {
                    for (int j = ymin; j < ymax && cpt < bytes.Length; j++)
                    {
                        if (i < nbLigne && j < nbCol)
                        {
                            // A 255 is written as 0 and never counts toward rawPeak.
                            if (bytes[cpt] != 255)
                            {

                                var v = bytes[cpt];
                                frame.Data[i, j] = v;
                                if (v > rawPeak)
                                    rawPeak = v;
                            }
                            else
                            {
                                frame.Data[i, j] = 0;
                            }
                        }
                        cpt++;
                    }
                }

                // Only 90 and -90 turn the grid; see RotateFrame.
                if (rotation != 0)
                    frame = RotateFrame(frame, rotation);


                // On the live path the frame is normalised against its own peak and computed at
                // once. Otherwise values stay raw and only MaxValue is set; CreateUltimateFrame
                // later uses that raw peak to calibrate every frame of a set alike.
                if (isrealtime)
                {
                    frame = CalibrateFrame(frame);
                    frame = ComputeFrame(frame);
                }
                else
                {
                    frame.MaxValue = rawPeak;
                }
            }

            return frame;
        }

        //Retourne une Frame Claibrée
        public static Frame CalibrateFrame(Frame f, byte maxval = 0)
        {
            // f.Data must be at least as large as this plate-sized grid.
            var result = new byte[App.CurrentContext.CurrentPlateSettings.NbLigne, App.CurrentContext.CurrentPlateSettings.NbCol];

            // recherche du max de valeurs
            if (maxval == 0)
            {
                // With no peak given, the highest value other than 0 and 255 is used.
                byteMax = 0;
                for (int x = 0; x < App.CurrentContext.CurrentPlateSettings.NbLigne; x++)
                    for (int y = 0; y < App.CurrentContext.CurrentPlateSettings.NbCol; y++)
                    {
                        var v = f.Data[x, y];
                        if (v > 0 && v > byteMax && v != 255)
                            byteMax = v;
                    }
            }


            // calibrage 
            else
                byteMax = maxval;

            // Each cell becomes value*255/byteMax, truncated by the cast. Example: byteMax 200
            // turns 100 into 127 and 200 into 255. With byteMax 0 the result stays all zeros.
            if (byteMax != 0)
                for (int x = 0; x < App.CurrentContext.CurrentPlateSettings.NbLigne; x++)
                    for (int y = 0; y < App.CurrentContext.CurrentPlateSettings.NbCol; y++)
                        result[x, y] = (byte)((f.Data[x, y] * 255f) / byteMax);

            // The same Frame object is returned, with its Data replaced by the new grid.
            f.Data = result;
            return f;
        }



        //renvoie la rotation de la frame pour etre compatible avec les chaussons
        public static Frame RotateFrame(Frame f, int rotation)
        {
            // The result is square, NbLigne on each side, and only the first NbLigne columns of
            // the source are read. Example with NbLigne 4: at 90, cell (0,0) moves to (3,0) and
            // (0,3) moves to (0,0); at -90, (0,0) moves to (0,3).
            var result = new byte[App.CurrentContext.CurrentPlateSettings.NbLigne, App.CurrentContext.CurrentPlateSettings.NbLigne];

            // Rotation de 90 degres vers la gauche
            if (rotation == 90)
                for (int x = 0; x < App.CurrentContext.CurrentPlateSettings.NbLigne; x++)
                    for (int y = 0; y < App.CurrentContext.CurrentPlateSettings.NbLigne; y++)
                        result[App.CurrentContext.CurrentPlateSettings.NbLigne - 1 - y, x] = f.Data[x, y];


            // Rotation de 90 degres vers la droite
            else if (rotation == -90)
                for (int x = 0; x < App.CurrentContext.CurrentPlateSettings.NbLigne; x++)
                    for (int y = 0; y < App.CurrentContext.CurrentPlateSettings.NbLigne; y++)
                        result[y, App.CurrentContext.CurrentPlateSettings.NbLigne - 1 - x] = f.Data[x, y];




            // Any other angle leaves the result all zeros, and that grid still replaces Data.
            f.Data = result;

            return f;
        }


        //Calcul des Propriétés de la Frame                                 
        public static Frame ComputeFrame(Frame f)
        {
            surface = 0;
            surfaceRight = 0;
            surfaceLeft = 0;
            somme = 0;
            pici = 0;
            pili = 0;
            sommeLeft = 0;
            piciLeft = 0;
            piliLeft = 0;

            sommeRight = 0;
            piciRight = 0;
            piliRight = 0;
            byteMax = 0;
            byteMin = 254;
            // Left means a 1-based column up to NbCol/2. Example: NbCol 48 puts columns 1..24 on
            // the left and 25..48 on the right.
            separationCentre = App.CurrentContext.CurrentPlateSettings.NbCol / 2;
            // Indexes run from 1, so the weighted sums count the first row and column at weight 1;
            // Data is read at the matching 0-based cell.
            for (int y = 1; y < (App.CurrentContext.CurrentPlateSettings.NbLigne + 1); y++)
                for (int x = 1; x < (App.CurrentContext.CurrentPlateSettings.NbCol + 1); x++)
                {
                    var v = (int)f.Data[y - 1, x - 1];


                    // max
                    if (v > 0)
                    {
                        // Only a strictly greater value moves the peak, so on ties the first cell
                        // in scan order keeps MaxX and MaxY, which are stored 0-based.
                        if (v > byteMax)
                        {

                            byteMax = (byte)v;
                            f.MaxX = x - 1;
                            f.MaxY = y - 1;
                        }
                        // min
                        if (v < byteMin && v > SeuilMin)
                            byteMin = (byte)v;

                        // Cells at or below SeuilMin (10) can still be the peak, but they are
                        // left out of sums, surfaces and side peaks.
                        if (v > SeuilMin)
                        {
                            // som + cgX + cgY
                            pili += v * y;
                            pici += v * x;
                            somme += v;
                            // surface
                            surface++;
                            //left side
                            if (x <= separationCentre)
                            {
                                // MaxLeft and MaxRight are compared with what the frame already
                                // holds; this method does not reset them.
                                if (f.MaxLeft < v)
                                    f.MaxLeft = v;
                                piliLeft += v * y;
                                piciLeft += v * x;
                                sommeLeft += v;
                                surfaceLeft++;
                            }
                            //rightside
                            else
                            {
                                if (f.MaxRight < v)
                                    f.MaxRight = v;
                                piliRight += v * y;
                                piciRight += v * x;
                                sommeRight += v;
                                surfaceRight++;
                            }
                        }
                    }
                }


            f.somme = somme;
            f.sommeLeft = sommeLeft;
            f.sommeRight = sommeRight;

            // coef spreads the patient's weight, times 1000, over the summed cell values.
            var weight = App.CurrentContext.CurrentPatient.Weight;

            // An empty frame (somme 0) gets 0: infinity times its zero peaks would be NaN.
            var coef = somme > 0 ? (weight * 1000d) / somme : 0;

            var surfaceM2 = surface * (App.CurrentContext.CurrentPlateSettings.DimCap * App.CurrentContext.CurrentPlateSettings.DimCap);
            
            f.MaxValue = byteMax;
            // Example: weight 70 and somme 7000 give coef 10; MaxLeft 200 with DimCap 2 then gives
            // MaxLpress 200*10/4 = 500.
            f.MaxLpress = (int)(f.MaxLeft * coef / (App.CurrentContext.CurrentPlateSettings.DimCap * App.CurrentContext.CurrentPlateSettings.DimCap));
            f.MaxRpress = (int)(f.MaxRight * coef / (App.CurrentContext.CurrentPlateSettings.DimCap * App.CurrentContext.CurrentPlateSettings.DimCap));
            if (somme > 0)
            {
                // Each centre is the value-weighted mean of the 1-based indexes, plus 1. Example:
                // value 20 at column 1 and at column 3 gives pici 80 and somme 40, so CGX is 3.
                f.CGX = pici / somme + 1;
                f.CGY = pili / somme + 1;
                // Surface and averages are set only when at least 4 cells counted; with fewer, the
                // frame keeps whatever values it already had.
                if (surface >= 4)
                {
                    f.Surface = Convert.ToInt32(Math.Round(surfaceM2));
                    f.Average = weight * 1000 / (surfaceM2);
                    // Integer division: somme 1000 over 3 cells gives 333.
                    f.AverageGraph = somme / surface;
                }
            }

            if (sommeLeft > 0)
            {
                f.CGLeftX = piciLeft / sommeLeft + 1;
                f.CGLeftY = piliLeft / sommeLeft + 1;
                if (surfaceLeft >= 4)
                {
                    var suf = surfaceLeft * (App.CurrentContext.CurrentPlateSettings.DimCap* App.CurrentContext.CurrentPlateSettings.DimCap);
                    f.SurfaceLeft = Convert.ToInt32(Math.Round(suf));
                    // Each side takes its share of the weight over its own area. RatioWeightLeft
                    // is that share in percent: sommeLeft 3000 of somme 7000 gives 42.86, rounded
                    // to 43.
                    f.AverageLeft = Math.Round((double)sommeLeft * weight / somme * 1000 / suf);
                    f.RatioWeightLeft = (int)Math.Round((double)(sommeLeft * 100) / somme);
                }
            }
            if (sommeRight > 0)
            {
                f.CGRightX = piciRight / sommeRight + 1;
                f.CGRightY = piliRight / sommeRight + 1;
                if (surfaceRight >= 4)
                {
                    var suf = surfaceRight * (App.CurrentContext.CurrentPlateSettings.DimCap * App.CurrentContext.CurrentPlateSettings.DimCap);
                    f.SurfaceRight = Convert.ToInt32(Math.Round(suf));
                    f.AverageRight = Math.Round((double)sommeRight * weight / somme * 1000 / suf);
                    f.RatioWeightRight = (int)Math.Round((double)(sommeRight * 100) / somme);
                }
            }
            
            // Stays 254 when no cell exceeded SeuilMin.
            f.Min = byteMin;
            return f;
        }



        //Créé une frame "Ultime" qui contient toutes les données des frames passées en argument
        public static Frame CreateUltimateFrame(List<Frame> frames)
        {
            // An empty list leaves this an all-zero grid, computed as such.
            Frame ffinal = new Frame();
            ffinal.Data = new byte[App.CurrentContext.CurrentPlateSettings.NbLigne, App.CurrentContext.CurrentPlateSettings.NbCol];
            byte maxVal = 0;
            int maxForce = 0;

            int LmaxForce = 0;

            int RmaxForce = 0;

            int minAverageGraph = 255;
            int maxAverageGraph = 0;


            // MaxValue here is the raw peak that CreateFrame records when isrealtime is false. If
            // every frame reports 0, CalibrateFrame falls back to each frame's own peak.
            foreach (Frame f in frames)
                if (f.MaxValue > maxVal)
                    maxVal = f.MaxValue;


            // The same lock as CreateFrame, since live frames may be decoded meanwhile.
            lock (decodeLock)
                for (int i = 0; i < frames.Count; i++)
                {
                    // The list entries are overwritten in place, so the caller's list ends up
                    // holding calibrated, computed frames.
                    frames[i] = FrameService.CalibrateFrame(frames[i], maxVal);
                    frames[i] = FrameService.ComputeFrame(frames[i]);
                }

            // maxForce, LmaxForce and RmaxForce become the largest totals over the set, overall
            // and for each side.
            foreach (Frame f in frames)
            {
                if (f.somme > maxForce)
                    maxForce = f.somme;
                if (f.sommeLeft > LmaxForce)
                    LmaxForce = f.sommeLeft;
                if (f.sommeRight > RmaxForce)
                    RmaxForce = f.sommeRight;
            }

            foreach (Frame f in frames)
            {
                if (maxForce > 0)
                {
                    if (f.AverageGraph < minAverageGraph)
                        minAverageGraph = f.AverageGraph;
                    if (f.AverageGraph > maxAverageGraph)
                        maxAverageGraph = f.AverageGraph;

                    // Each figure is scaled by the frame's share of the heaviest total, so that
                    // frame keeps its values and lighter ones shrink. Example: somme 3500 against
                    // maxForce 7000 turns Average 40 into 20.
                    f.Average = Math.Round((f.Average * f.somme) / maxForce);
                    f.MaxLpress = Convert.ToInt32(Math.Round((double)f.MaxLpress * f.somme / maxForce));
                    f.MaxRpress = Convert.ToInt32(Math.Round((double)f.MaxRpress * f.somme / maxForce));
                }
                if (LmaxForce > 0)
                    f.AverageLeft = Math.Round((f.AverageLeft * f.sommeLeft) / LmaxForce);
                if (RmaxForce > 0)
                    f.AverageRight = Math.Round((f.AverageRight * f.sommeRight) / RmaxForce);

                // ffinal.Data becomes the highest value of each cell across all frames.
                for (int i = 0; i < App.CurrentContext.CurrentPlateSettings.NbLigne; i++)
                    for (int j = 0; j < App.CurrentContext.CurrentPlateSettings.NbCol; j++)
                    {
                        byte pval = f.Data[i, j];
                        if (ffinal.Data[i, j] < pval)
                            ffinal.Data[i, j] = pval;
                        if (ffinal.MaxValue < pval)
                            ffinal.MaxValue = pval;
                    }
            }
            // The merged grid is computed like any frame. Its somme is at least maxForce, since
            // every cell is at least as high as in any single frame, so the rescaling below never
            // lowers its figures.
            lock (decodeLock)
                ffinal = FrameService.ComputeFrame(ffinal);

            if (maxForce > 0)
            {
                ffinal.Average = Math.Round((ffinal.Average * ffinal.somme) / maxForce);
                ffinal.MaxLpress = Convert.ToInt32(Math.Round((double)ffinal.MaxLpress * ffinal.somme / maxForce));
                ffinal.MaxRpress = Convert.ToInt32(Math.Round((double)ffinal.MaxRpress * ffinal.somme / maxForce));
                // These span the per-frame AverageGraph values; the minimum starts from 255.
                ffinal.MaxAverageGraph = maxAverageGraph;
                ffinal.MinAverageGraph = minAverageGraph;

            }

            if (LmaxForce > 0)
                ffinal.AverageLeft = Math.Round((ffinal.AverageLeft * ffinal.sommeLeft) / LmaxForce);
            if (RmaxForce > 0)
                ffinal.AverageRight = Math.Round((ffinal.AverageRight * ffinal.sommeRight) / RmaxForce);
            return ffinal;

        }
    }
}
