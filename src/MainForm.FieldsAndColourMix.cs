/*
 * Turns stored per-pixel iteration values into a coloured image in the picture box. replot_colmix
 * scales each full-size value in bgarr by brightness and minimum, bends it with the contrast curve
 * and compresses high positions before looking it up in a 7671-entry palette, optionally dithering
 * between neighbouring colour runs; column bands of the image are drawn by parallel threads.
 * replot_small applies the same mapping to the smarr preview on the calling thread, without
 * dithering. With stripes on, each band of 1000 iteration values alternates between two palettes.
 * Both methods fill a managed copy of a locked 32-bit bitmap, copy it back, and set the bitmap as
 * the picture box's background image.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.InteropServices;
using Triple;
namespace Fractal
{
	public partial class MainForm : Form {
		#region my variables
		private UInt16 winsizex, winsizey;//width and height of picture box, set in Initialize Component
        private Int16 xp,yp;//xp, yp are current pixel coordinates
		/// <summary>
		/// bscl is the factor from an iteration value above the minimum to a palette position; both
		/// replot methods set it to brighten * bscl2 * 10, and replot_colmix replaces it with
		/// brightness_override[2] * 10 unless globals.stitchme is 5.
		/// </summary>
		private float bscl, bscl2, brighten;
		private int temp2;
		private UInt16 smax, smay;
		/// <summary>
		/// Iteration value that maps to palette position 1; replot_small subtracts it directly,
		/// replot_colmix through minvalf.
		/// </summary>
		private UInt32 minval;
		private float temp;
		/// <summary>
		/// Number of worker threads replot_colmix starts; thread_done must hold at least this many
		/// entries.
		/// </summary>
		private Int16 threads;
		private int threadfinish;
		/// <summary>
		/// replot_colmix sets this to 1 for the whole redraw and back to 0 once the bitmap is
		/// shown.
		/// </summary>
		private Int16 plotting;//is the background plotting currently
		/// <summary>
		/// Palette number; below 14 the positions above 5110 are compressed before lookup, from 14
		/// on they are not.
		/// </summary>
		private int colpal;//indexes for colour array lists
		/// <summary>
		/// When set, iteration values alternate between the two palettes of a pair every 1000
		/// values.
		/// </summary>
		private bool stripes;
		/// PICTURE BOX ///
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Palettes of 7671 entries per channel, column 0 red, 1 green, 2 blue; replot_small reads
		/// colarr2 and colarr3, replot_colmix the C pair, and the second of each pair is used only
		/// for stripes.
		/// </summary>
		private byte[,] colarr2, colarr3, colarr2C, colarr3C;
		//BACKGROUND STORAGE AREAS : large and small background arrays
		private UInt16[] thread_done;
		/// <summary>
		/// Preview iteration values indexed [x, y], smax by smay; 0 is drawn with palette entry 0.
		/// </summary>
		private int[,] smarr;
		/// <summary>
		/// Full-size iteration values indexed [x, y]; 0 is drawn with palette entry 0, any other
		/// value is scaled to entries 1 to 7670.
		/// </summary>
		private volatile UInt32[,] bgarr;
		/// <summary>
		/// Index 2 holds the brightness scale replot_colmix uses when globals.stitchme is not 5.
		/// </summary>
		private float[] brightness_override;
		/// <summary>
		/// Index 2 holds the minimum replot_colmix uses when globals.stitchme is not 5; in stitch
		/// mode 5 it stores the current minval there.
		/// </summary>
		private float[] minvalue_override;
		/// <summary>
		/// Minimum read by replot_colmix's worker threads, chosen before they start.
		/// </summary>
		private float minvalf;
		/// <summary>
		/// Exponent of the contrast curve; at 1 the curve leaves positions unchanged, since coef
		/// becomes 5500^0 = 1.
		/// </summary>
		private double contrast;
		// The largest render, supersampling included; bgarr rows are yres_max + 1 apart.
		internal const int xres_max = 3840, yres_max = 2160;
		/// <summary>1 / ln 2, for the smoothing term of the power-2 formulas.</summary>
		private static readonly double rln2 = 1 / Math.Log(2);
		private float scl, xrange, xcenter, ycenter, xleft, ytop, aspectratio, aspectratio2, power, temp3, binsize2, pxrange, itermodifier, rlnks;
		private double xcenterd, ycenterd, xleftd, ytopd, rlnk;
		private int prec, aprec, cancel_all, frame, totalframes, subframe, subframeint, keyframe, lastkeyframe, pframe, mousedraw, pointclick, xres, yres;
		private UInt16 escape_value_sq, equation, gridxl, gridyl, smaxt;
		private UInt32 escape_iter;
		private Int16 box_right, box_bottom, box_left, box_top, sgn, ofsx, ofsy;
		private BigRat xcentera, ycentera, xlefta, ytopa;
		private UInt16[] grid;
		private UInt32[] medarr;
		private int[,] colarrlo, colarrhi, colarrlo3, colarrhi3;
		private byte[,] colarr2A, colarr2B, colarr3A, colarr3B;
		private float[] polynomial;
		// Stitch runs keep the values of the two keyframes of the current pair.
		private float[] stitch_r, stitch_range_kf, stitch_x, stitch_y, stitch_power, stitch_bright;
		private double[] stitch_xd, stitch_yd, stitch_contrast;
		private BigRat[] stitch_xa, stitch_ya;
		private uint[] stitch_iter;
		private int[] stitch_equation, stitch_color, stitch_stripes;
		private double[] stitch_escape_vs;
		private string temps;
		private Graphics g;
		private Pen myPen;
		private Bitmap bmarr;
		private bool doreplot;
		private FormProgress pfrm;
		#endregion
		/// <summary>
		/// Redraws the full-size image from bgarr with the current brightness, contrast, palette
		/// and dither settings, blocking the calling thread until every worker has written its
		/// columns.
		/// </summary>
		private void replot_colmix(){
			plotting = 1;
			// Read once, so every thread uses the same setting for the whole redraw.
			bool dither = globals.dither;
			bscl = brighten * bscl2 * 10;
			if (globals.stitchme != 5) {
				bscl = brightness_override [2] * 10;
			}
			// Stitch mode 5 records the live minimum into the override slot; other modes take the
			// recorded value instead.
			if (globals.stitchme == 5) {
				minvalue_override [2] = minval;
				minvalf = minval;
			} else {
				minvalf = minvalue_override [2];
			}
			// coef keeps position 5500 fixed under the curve coef * p^contrast: with contrast 0.5,
			// coef = 5500^0.5 ≈ 74.2, so 5500 stays 5500 while position 100 rises to about 742.
			float coef = (float)System.Math.Pow (5500, 1 - contrast);

            // For each palette index and channel, lo is the first index of the run of equal values
            // it lies in and hi the first index of the next run; the dither step chooses between
            // these two. Index 0 is left at 0.
            int[,] colarrhi2c = new int[7671, 3];
            int[,] colarrhi3c = new int[7671, 3];
            int[,] colarrlo2c = new int[7671, 3];
            int[,] colarrlo3c = new int[7671, 3];
            int rgbi2, rgbi3;
            // Example: if channel 0 of colarr2C holds one value at indices 1 to 4 and another from
            // 5, then at n2 = 5 indices 1 to 4 get lo 1 and hi 5.
            for (int b = 0; b < 3; b++) {
                rgbi2 = 1;
                for (int n2 = 2; n2 < 7669; n2++) {
                    if (colarr2C[n2, b] != colarr2C[n2 - 1, b]) {
                        for (int n3 = rgbi2; n3 < n2; n3++) {
                            colarrhi2c[n3, b] = n2;
                            colarrlo2c[n3, b] = rgbi2;
                        }
                        rgbi2 = n2;
                    }
                }
                // The last run ends at 7669, and every index in it starts at rgbi2.
                for (int n3 = rgbi2; n3 < 7669; n3++) {
                    colarrhi2c[n3, b] = 7669;
                    colarrlo2c[n3, b] = rgbi2;
                }
            }

            // Same run tables for the stripe palette colarr3C.
            for (int b = 0; b < 3; b++) {
                rgbi3 = 1;
                for (int n2 = 2; n2 < 7669; n2++) {
                    if (colarr3C[n2, b] != colarr3C[n2 - 1, b]) {
                        for (int n3 = rgbi3; n3 < n2; n3++) {
                            colarrhi3c[n3, b] = n2;
                            colarrlo3c[n3, b] = rgbi3;
                        }
                        rgbi3 = n2;
                    }
                }
                for (int n3 = rgbi3; n3 < 7669; n3++) {
                    colarrhi3c[n3, b] = 7669;
                    colarrlo3c[n3, b] = rgbi3;
                }
            }
            // Detaches the old images before the new bitmap is built.
            pictureBox1.Image = null;
			pictureBox1.BackgroundImage = null;
            // A new Bitmap defaults to 32 bits per pixel, so each pixel takes 4 bytes in blue,
            // green, red, alpha order.
            Bitmap bmp = new Bitmap(winsizex, winsizey);

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, winsizex, winsizey), ImageLockMode.ReadWrite, bmp.PixelFormat);

            int byteCount = bmpData.Stride * winsizey;
            byte[] pixels = new byte[byteCount];
            IntPtr ptrFirstPixel = bmpData.Scan0;
            // Workers write into this managed copy; it goes back to the bitmap only after all of
            // them finish.
            Marshal.Copy(ptrFirstPixel, pixels, 0, pixels.Length);

            if (stripes)
            {
                List<Thread> thread_list = new List<Thread>(threads);
                for (int keys = 0; keys < threads; keys++) {
                    int proc2 = keys;
                    thread_done[proc2] = 0;
                   thread_list.Add(new Thread(() => {
                       var temppix = 0U;
                       // Seeded from the thread index, so a given thread count gives the same
                       // dither pattern on every redraw.
                       System.Random RndGen = new System.Random(1000 + proc2);
                       int temp3 = 0;
                       int temp4 = 0;
                       int temp5 = 0;
                       // Columns are split into bands of winsizex / threads + 1: 800 wide with 6
                       // threads gives 134, so thread 5 starts at 670 and its stop of 804 is
                       // clamped to 800. Bands don't overlap, so no two threads write the same
                       // bytes.
                       int threadspan = (winsizex / threads + 1);
                       float tempsmallpos;
                       int temppix2;
                       Int16 xstart = (Int16)(threadspan * proc2);//proc2 = the thread
                       int xstop = threadspan * (proc2 + 1);
                       bool odd;

                       for (Int16 yp = 0; yp < winsizey; yp++)
                       {
                           int bitmappos = bmpData.Stride * yp;//bytepos on screen to start writing a row of pixels
                           if (xstop > winsizex)
                           {
                               xstop = winsizex;
                           }

                           for (Int16 xp = xstart; xp < xstop; xp++)
                           {
                               int bitmappos2 = xp * 4;
                               temppix = bgarr[xp, yp];
                               // A zero value skips the stripe test below, keeps odd true and is
                               // drawn from colarr2C entry 0.
                               odd = true;

                               if (temppix > 0)
                               {
                                   // Subtracting the minimum, scaling by bscl and adding 1 puts
                                   // the minimum at position 1; clamping to at least 1 keeps the
                                   // Pow base positive.
                                   tempsmallpos = ((float)temppix - minvalf) * bscl + 1.0f;
                                   if (tempsmallpos < 1.0f)
                                   { tempsmallpos = 1.0f; }
                                   tempsmallpos = coef * (float)System.Math.Pow(tempsmallpos, contrast);
                                   if (tempsmallpos < 1.0f)
                                   { tempsmallpos = 1; }
                                   // For palettes below 14, positions above 5110 are compressed:
                                   // 6110 becomes 5110 + 1000^0.8 ≈ 5361.
                                   if (tempsmallpos > 5110 & colpal < 14) { tempsmallpos = (float)System.Math.Pow(tempsmallpos - 5110, 0.8f) + 5110; }

                                   temppix2 = (int)tempsmallpos;
                                   temp3 = temppix2; temp4 = temppix2; temp5 = temppix2;

                                   // Even thousands take the second palette: 2500 gives 1 * 2 == 2
                                   // and uses colarr3C, while 1500 gives 0 against 1 and stays
                                   // with colarr2C.
                                   if (temppix / 2000 * 2 == temppix / 1000)
                                   { odd = false; }

                                   // Each channel moves up to the start of the next run with
                                   // probability (pos - lo) / (hi - lo); with lo 1, hi 5 and pos 4
                                   // that is 3 in 4. The bound keeps the lookup within the indices
                                   // the run tables fill.
                                   if (dither && temppix2 < 7668)
                                   {
                                       if (odd)
                                       {
                                           if (RndGen.NextDouble() * (colarrhi2c[temppix2, 0] - colarrlo2c[temppix2, 0]) < (tempsmallpos - colarrlo2c[temppix2, 0]))
                                           {
                                               temp3 = colarrhi2c[temppix2, 0];
                                           }
                                           if (RndGen.NextDouble() * (colarrhi2c[temppix2, 1] - colarrlo2c[temppix2, 1]) < (tempsmallpos - colarrlo2c[temppix2, 1]))
                                           {
                                               temp4 = colarrhi2c[temppix2, 1];
                                           }
                                           if (RndGen.NextDouble() * (colarrhi2c[temppix2, 2] - colarrlo2c[temppix2, 2]) < (tempsmallpos - colarrlo2c[temppix2, 2]))
                                           {
                                               temp5 = colarrhi2c[temppix2, 2];
                                           }
                                       }
                                       else
                                       {
                                           if (RndGen.NextDouble() * (colarrhi3c[temppix2, 0] - colarrlo3c[temppix2, 0]) < (tempsmallpos - colarrlo3c[temppix2, 0]))
                                           {
                                               temp3 = colarrhi3c[temppix2, 0];
                                           }
                                           if (RndGen.NextDouble() * (colarrhi3c[temppix2, 1] - colarrlo3c[temppix2, 1]) < (tempsmallpos - colarrlo3c[temppix2, 1]))
                                           {
                                               temp4 = colarrhi3c[temppix2, 1];
                                           }
                                           if (RndGen.NextDouble() * (colarrhi3c[temppix2, 2] - colarrlo3c[temppix2, 2]) < (tempsmallpos - colarrlo3c[temppix2, 2]))
                                           {
                                               temp5 = colarrhi3c[temppix2, 2];
                                           }
                                       }
                                   }
                                   // The dithered or truncated index stays within 1 to 7670, the
                                   // palette's last entry.
                                   if (temp3 > 7670) { temp3 = 7670; }
                                   if (temp4 > 7670) { temp4 = 7670; }
                                   if (temp5 > 7670) { temp5 = 7670; }

                                   if (temp3 < 1) { temp3 = 1; }
                                   if (temp4 < 1) { temp4 = 1; }
                                   if (temp5 < 1) { temp5 = 1; }
                               }
                               else
                               {
                                   temp3 = 0; temp4 = 0; temp5 = 0;
                               }
                               if (odd) {
                                   // Bytes go blue, green, red, alpha, each channel read at its
                                   // own index, because dithering can move the channels
                                   // differently.
                                   pixels[bitmappos + bitmappos2] = colarr2C[temp5, 2];
                                   pixels[bitmappos + bitmappos2 + 1] = colarr2C[temp4, 1];
                                   pixels[bitmappos + bitmappos2 + 2] = colarr2C[temp3, 0];
                                   pixels[bitmappos + bitmappos2 + 3] = 255;
                               } else {
                                   pixels[bitmappos + bitmappos2] = colarr3C[temp5, 2];
                                   pixels[bitmappos + bitmappos2 + 1] = colarr3C[temp4, 1];
                                   pixels[bitmappos + bitmappos2 + 2] = colarr3C[temp3, 0];
                                   pixels[bitmappos + bitmappos2 + 3] = 255;
                               }
                           }
                       }
                       // The wait loop on the calling thread reads this flag.
                       thread_done[proc2] = 1;
                       Interlocked.Increment(ref threadfinish);
                       return;
                   }));//added here so threads launch, changing proc2 later
               }

               foreach (Thread thread in thread_list) {
                   thread.Start();
               }
            }

            else
            {
                // Without stripes the same thread layout is used and every pixel reads colarr2C.
                List<Thread> thread_list2 = new List<Thread>(threads);
                for (int keys = 0; keys < threads; keys++) {
                    int proc2 = keys;
                    thread_done[proc2] = 0;
                    thread_list2.Add(new Thread(() => {
                        UInt32 temppix = 0;
                        System.Random RndGen = new System.Random(1000 + proc2);
                        int temp3 = 0;
                        int temp4 = 0;
                        int temp5 = 0;
                        int threadspan = (winsizex / threads + 1);
                        float tempsmallpos;
                        int temppix2;
                        Int16 xstart = (Int16)(threadspan * proc2);//proc2 = the thread
                        int xstop = threadspan * (proc2 + 1);

                        for (Int16 yp = 0; yp < winsizey; yp++)
                        {
                            int bitmappos = bmpData.Stride * yp;//bytepos on screen to start writing a row of pixels
                            if (xstop > winsizex)
                            {
                                xstop = winsizex;
                            }

                            for (Int16 xp = xstart; xp < xstop; xp++)
                            {
                                int bitmappos2 = xp * 4;
                                temppix = bgarr[xp, yp];

                                if (temppix > 0)
                                {
                                    tempsmallpos = ((float)temppix - minvalf) * bscl + 1.0f;
                                    if (tempsmallpos < 1.0f)
                                    { tempsmallpos = 1.0f; }
                                    tempsmallpos = coef * (float)System.Math.Pow(tempsmallpos, contrast);
                                    if (tempsmallpos < 1.0f)
                                    { tempsmallpos = 1; }
                                    if (tempsmallpos > 5110 & colpal < 14) { tempsmallpos = (float)System.Math.Pow(tempsmallpos - 5110, 0.8f) + 5110; }

                                    // The cast truncates; the fraction it drops is what the dither
                                    // step uses to pick the next run.
                                    temppix2 = (int)tempsmallpos;
                                    temp3 = temppix2; temp4 = temppix2; temp5 = temppix2;

                                    if (dither && temppix2 < 7668)
                                    {
                                        if (RndGen.NextDouble() * (colarrhi2c[temppix2, 0] - colarrlo2c[temppix2, 0]) < (tempsmallpos - colarrlo2c[temppix2, 0]))
                                        {
                                            temp3 = colarrhi2c[temppix2, 0];
                                        }
                                        if (RndGen.NextDouble() * (colarrhi2c[temppix2, 1] - colarrlo2c[temppix2, 1]) < (tempsmallpos - colarrlo2c[temppix2, 1]))
                                        {
                                            temp4 = colarrhi2c[temppix2, 1];
                                        }
                                        if (RndGen.NextDouble() * (colarrhi2c[temppix2, 2] - colarrlo2c[temppix2, 2]) < (tempsmallpos - colarrlo2c[temppix2, 2]))
                                        {
                                            temp5 = colarrhi2c[temppix2, 2];
                                        }
                                    }
                                    if (temp3 > 7670) { temp3 = 7670; }
                                    if (temp4 > 7670) { temp4 = 7670; }
                                    if (temp5 > 7670) { temp5 = 7670; }

                                    if (temp3 < 1) { temp3 = 1; }
                                    if (temp4 < 1) { temp4 = 1; }
                                    if (temp5 < 1) { temp5 = 1; }
                                }
                                else
                                {
                                    temp3 = 0; temp4 = 0; temp5 = 0;
                                }
                                pixels[bitmappos + bitmappos2] = colarr2C[temp5, 2];
                                pixels[bitmappos + bitmappos2 + 1] = colarr2C[temp4, 1];
                                pixels[bitmappos + bitmappos2 + 2] = colarr2C[temp3, 0];
                                pixels[bitmappos + bitmappos2 + 3] = 255;
                            }
                        }
                        Interlocked.Increment(ref threadfinish);
                        thread_done[proc2] = 1;
                        return;
                    }));//added here so threads launch, changing proc2
                }        

                foreach (Thread thread in thread_list2) {
                    thread.Start();
               }
            }
            // Spins on the calling thread until the flags sum to threads; the copy back and
            // UnlockBits below must not run while a worker still writes pixels or reads
            // bmpData.Stride.
            int isdone2 = 0;
            while (isdone2 < threads)
            {
                isdone2 = 0;
                for (temp2 = 0; temp2 < threads; temp2++) { isdone2 += thread_done[temp2]; }
            }
            // The finished bytes go into the bitmap before it is unlocked, and it must be unlocked
            // before the picture box can draw it.
            Marshal.Copy(pixels, 0, ptrFirstPixel, pixels.Length);
            bmp.UnlockBits(bmpData);
            pictureBox1.Image = null;
            // Setting the background image invalidates the picture box, and Update repaints it at
            // once rather than on the next message loop pass.
            pictureBox1.BackgroundImage = bmp;
            pictureBox1.Update();
            plotting = 0;
		}//end of replot_colmix
		#region picturebox
		/// <summary>
		/// Draws the small preview from smarr into an smax by smay bitmap on the calling thread,
		/// with the same brightness and contrast mapping as replot_colmix but without dithering or
		/// stitch overrides, using the palettes colarr2 and colarr3.
		/// </summary>
		private void replot_small(){
            float coef = (float)System.Math.Pow(5500, 1 - contrast);
            bscl = brighten * bscl2 * 10;
			pictureBox1.Image = null;
			pictureBox1.BackgroundImage = null;
            Bitmap bmp = new Bitmap(smax, smay);

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, smax, smay), ImageLockMode.ReadWrite, bmp.PixelFormat);

            int byteCount = bmpData.Stride * smay;
            byte[] pixels = new byte[byteCount];
            IntPtr ptrFirstPixel = bmpData.Scan0;
            Marshal.Copy(ptrFirstPixel, pixels, 0, pixels.Length);
			int smallval = 0;
            if (stripes)
            {
                // xp, yp, temp and temp2 here are the form's fields, not locals.
                for (yp = 0; yp < smay; yp++)
                {
                    int bitmappos = bmpData.Stride * yp;//bytepos on screen to start writing a row of pixels
                    for (xp = 0; xp < smax; xp++)
                    {
                        Int16 bitmappos2 = (Int16)(xp * 4);
						smallval = smarr[xp, yp];
                        if (smallval > 0)
                        {
                            // Values below the minimum clamp to 0 here rather than 1; the clamp
                            // after the contrast curve then raises the result to at least 1.
                            temp = (smallval - (int)minval) * bscl + 1.0f;
                            if (temp < 0)
                            { temp = 0; }
                            temp = coef * (float)System.Math.Pow(temp, contrast);
                            if (temp < 1)
                            { temp = 1; }
                            // Convert.ToInt32 rounds to the nearest integer, halves to even, where
                            // replot_colmix truncates.
                            temp2 = System.Convert.ToInt32(temp);
                            // Same compression as replot_colmix, applied to the rounded integer.
                            if (temp2 > 5110 & colpal < 14) { temp2 = (int)System.Math.Pow(temp2 - 5110, 0.8f) + 5110; }
                            if (temp2 > 7670) { temp2 = 7670; }
                            if (temp2 < 1) { temp2 = 1; }
						}
                        else
                        {
                            temp2 = 0;
                        }
                        // Unlike replot_colmix, this test also runs for zero values, so a zero
                        // pixel takes colarr3 entry 0.
                        if (smallval / 2000 * 2 == smallval / 1000)
                        {
                            pixels[bitmappos + bitmappos2] = colarr2[temp2, 2];
                            pixels[bitmappos + bitmappos2 + 1] = colarr2[temp2, 1];
                            pixels[bitmappos + bitmappos2 + 2] = colarr2[temp2, 0];
                            pixels[bitmappos + bitmappos2 + 3] = 255;
                        }
                        else
                        {
                            pixels[bitmappos + bitmappos2] = colarr3[temp2, 2];
                            pixels[bitmappos + bitmappos2 + 1] = colarr3[temp2, 1];
                            pixels[bitmappos + bitmappos2 + 2] = colarr3[temp2, 0];
                            pixels[bitmappos + bitmappos2 + 3] = 255;
                        }
                    }
                }
            }
            else
            {
                // Without stripes every pixel reads colarr2.
                for (yp = 0; yp < smay; yp++)
                {
                    int bitmappos = bmpData.Stride * yp;//bytepos on screen to start writing a row of pixels
                    for (xp = 0; xp < smax; xp++)
                    {
                        Int16 bitmappos2 = (Int16)(xp * 4);
						smallval = smarr[xp, yp];

						if (smallval > 0)
                        {
                            temp = (smallval - (int)minval) * bscl + 1.0f;
                            if (temp < 0)
                            { temp = 0; }
                            temp = coef * (float)System.Math.Pow(temp, contrast);
                            if (temp < 1)
                            { temp = 1; }
                            temp2 = Convert.ToInt32(temp);
                            if (temp2 > 5110 & colpal < 14) { temp2 = (int)System.Math.Pow(temp2 - 5110, 0.8f) + 5110; }
                            if (temp2 > 7670) { temp2 = 7670; }
                            if (temp2 < 1) { temp2 = 1; }
						}
                        else
                        {
                            temp2 = 0;
                        }
                        pixels[bitmappos + bitmappos2] = colarr2[temp2, 2];
                        pixels[bitmappos + bitmappos2 + 1] = colarr2[temp2, 1];
                        pixels[bitmappos + bitmappos2 + 2] = colarr2[temp2, 0];
                        pixels[bitmappos + bitmappos2 + 3] = 255;
                    }
                }
            }

  			// Copies the finished bytes into the bitmap before it is unlocked and shown.
  			Marshal.Copy(pixels, 0, ptrFirstPixel, pixels.Length);
            bmp.UnlockBits(bmpData);
            pictureBox1.Image = null;//clear old image, use bitmap (more effecient memory)
            pictureBox1.BackgroundImage = bmp;
            pictureBox1.Update();
        }

        #endregion
	}
}
