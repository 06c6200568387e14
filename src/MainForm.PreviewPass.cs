/*
 * Starts the coarse first pass of a fractal render. It reads the view center from textX and textY
 * and derives the left and top edges of the view in the arithmetic that prec selects: float,
 * double, Triple, Quadruple or BigRat. It then starts `threads` worker threads, each running an
 * escape-time kernel at one point per 8x8 pixel block, and returns without joining them. Workers
 * split the columns by interleaving, write their counts into smarr, medarr and bgarr, and stop
 * early once cancel_all is 1. The edge fields must be set before any thread starts, because the
 * worker lambdas read those fields when they run. With Quadruple and globals.perturb set, every
 * pixel of each block is filled through a series expansion around the block's sample point.
 */
using System;
using System.Drawing.Imaging;
using System.Numerics;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

namespace Fractal
{
    public partial class MainForm
    {
        /// <summary>
        /// Starts a coarse preview render. It clears the previous results, derives the top-left
        /// corner of the view in the arithmetic chosen by prec, then launches `threads` worker
        /// threads and returns without waiting. Each worker samples one point per 8x8 block of
        /// screen pixels and signals completion through thread_done and threadfinish.
        /// </summary>
        private async void PlotMe_part1()
        {

            // Only the flat medarr buffer is cleared here, smax * smay entries, one per coarse
            // sample. smarr and bgarr are not cleared; the workers overwrite the entries they
            // reach.
            Array.Clear(medarr, 0, smax * smay); //clear data array

            
            //PlotMe Vars
            BigRat tempd = default(BigRat); //pixel step as a bigrational

            // In this branch the Triple and Quadruple centers are widened from the parsed double,
            // so they hold no more digits than the double does.
            if (prec == 0) //float precision
            { 
                // double.Parse throws on text it cannot read. That happens before any thread is
                // created, so no worker is launched then.
                xcenterd = double.Parse(textX.Text);
                ycenterd = double.Parse(textY.Text);
                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;
                globals.xcentert = (Triple.Trip)xcenterd;
                globals.ycentert = (Triple.Trip)ycenterd;
                globals.xcenterq = (Quadruple)xcenterd;
                globals.ycenterq = (Quadruple)ycenterd;
                // Worked example: winsizex 800, scl 0.005 and center x -0.5 give xleft =
                // -0.005*400 - 0.5 = -2.5. With winsizey 600 and center y 0, ytop = 0.005*300 =
                // 1.5. The left edge lies half a window width left of the center and the top edge
                // half a height above it.
                xleft = -scl * (Convert.ToSingle(winsizex) / 2) + xcenter; //screen edge min
                ytop = +scl * (Convert.ToSingle(winsizey) / 2) + ycenter; //screen edge max             
            }
            else if (prec == 1) //double precision
            {
                xcenterd = double.Parse(textX.Text);
                ycenterd = double.Parse(textY.Text);
                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;
                // StringToTriple parses the text itself, so the Triple center keeps digits that
                // the double parse above rounded away. The Quadruple center is still only widened
                // from the double.
                globals.xcentert = BigRat.StringToTriple(textX.Text);
                globals.ycentert = BigRat.StringToTriple(textY.Text);
                globals.xcenterq = (Quadruple)xcenterd;
                globals.ycenterq = (Quadruple)ycenterd;
                // The half-window offset is formed from scl and the window size converted to
                // single, then added to the double center. The result, xleftd and ytopd, feeds the
                // double kernels.
                xleftd = -scl * (Convert.ToSingle(winsizex) / 2) + xcenterd; //screen edge min
                ytopd = +scl * (Convert.ToSingle(winsizey) / 2) + ycenterd; //screen edge max     
            }
            else if (prec == 2 )//triple softfloat
            {

                // The Triple center is parsed first, and the double and float centers are derived
                // from it. All three therefore agree with the Triple value instead of each
                // rounding the text separately.
                globals.xcentert = BigRat.StringToTriple(textX.Text);
                globals.ycentert = BigRat.StringToTriple(textY.Text);
                xcenterd = (double)globals.xcentert; //doubles are used in some places
                ycenterd = (double)globals.ycentert; //so we need a double also
                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;
                globals.xcenterq = Quadruple.FromString(textX.Text);
                globals.ycenterq = Quadruple.FromString(textY.Text);
                // xleftt and ytopt are the Triple edges read by the Triple workers. The
                // half-window offset is computed in double and widened, then added to the full
                // Triple center.
                globals.xleftt = (Triple.Trip)(-scl*(winsizex/2.0)) + globals.xcentert; //screen edge min
                globals.ytopt = (Triple.Trip)(+scl*(winsizey/2.0)) + globals.ycentert; //screen edge max     

            }
            else if (prec == 3 || (prec == 4 && equation >= 2)) //quadruple softfloat
            {

                // This branch also runs when prec is 4 and equation is 2 or above, so those
                // equations get Quadruple edges and, below, Quadruple kernels rather than BigRat.
                xcenterd = double.Parse(textX.Text);
                ycenterd = double.Parse(textY.Text);
                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;
                globals.xcentert = BigRat.StringToTriple(textX.Text);
                globals.ycentert = BigRat.StringToTriple(textY.Text);
                globals.xcenterq = Quadruple.FromString(textX.Text);
                globals.ycenterq = Quadruple.FromString(textY.Text);
                // xleftq and ytopq feed the Quadruple workers. The BigRat edges xlefta and ytopa
                // are also prepared further down in this branch.
                globals.xleftq = (Quadruple)(-scl*(Convert.ToDouble(winsizex)/2)) + globals.xcenterq ; //screen edge min
                globals.ytopq = (Quadruple)(+scl*(Convert.ToDouble(winsizey)/2)) + globals.ycenterq ; //screen edge max     

                // xrange2 minus xrange3 equals xrange / (winsizex * (winsizex + 1)), the gap
                // between two grids of winsizex and winsizex + 1 points across the same width. The
                // example at the aprec line traces it.
                double xrange2 = (double)xrange / winsizex;  // difference between screen pixels
                double xrange3 = (double)xrange / (winsizex + 1); //difference between fractal pixels
                double xrange4 = xrange2 - xrange3; //pixel smallest difference in decimal value
                // Working precision in decimal digits: enough to separate positions xrange4 apart
                // at the magnitude of the center, or of the width if that is larger, plus 3 spare.
                // Example: xrange 4 and winsizex 1000 give xrange4 = 4/(1000*1001) ≈ 4.0e-6. With
                // center 5, log10(5) = 0.70 and -log10(4.0e-6) = 5.40, so aprec = (int)6.10 + 3 = 9.
                aprec = (int)(Math.Log10(Math.Max(Math.Max(Math.Abs(xcenterd), Math.Abs(ycenterd)), xrange)) - Math.Log10(xrange4)) + 3;
                // globals.aprec copies aprec so that code reading globals sees the same digit
                // count.
                globals.aprec = aprec;

                // The centers are parsed again from the text at aprec digits into BigRat, so the
                // BigRat edges below start from the typed digits and not from the double.
                xcentera = BigRat.StringToBigRat(textX.Text, aprec);
                ycentera = BigRat.StringToBigRat(textY.Text, aprec);

                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;

                // Each half-window offset is converted to BigRat at aprec digits and added to the
                // matching BigRat center.
                xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * (Convert.ToDouble(winsizex) / 2), aprec), xcentera); //screen edge min

                ytopa = BigRat.Add(BigRat.DoubleToBigRat(+scl * (Convert.ToDouble(winsizey) / 2), aprec), ycentera); //screen edge max     
            
            }
            else if (prec == 4 && equation < 2)//BIGRATIONAL
            {
               

                // aprec is worked out the same way as in the Quadruple branch, and the worked
                // example there applies here too.
                double xrange2 = (double)xrange / winsizex;  // difference between screen pixels
                double xrange3 = (double)xrange / (winsizex + 1); //difference between fractal pixels
                double xrange4 = xrange2 - xrange3; //pixel smallest difference in decimal value
                aprec = (int)(Math.Log10(Math.Max(Math.Max(Math.Abs(xcenterd), Math.Abs(ycenterd)), xrange)) - Math.Log10(xrange4)) + 3;
                globals.aprec = aprec;

                // tempd is the spacing between coarse samples, scl * 8, held as a BigRat. Each
                // worker multiplies its numerator by the column or row index.
                tempd = BigRat.DoubleToBigRat(scl * 8, aprec);

                xcentera = BigRat.StringToBigRat(textX.Text, aprec);
                ycentera = BigRat.StringToBigRat(textY.Text, aprec);

                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;

                xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * (Convert.ToDouble(winsizex) / 2), aprec), xcentera); //screen edge min

                ytopa = BigRat.Add(BigRat.DoubleToBigRat(+scl * (Convert.ToDouble(winsizey) / 2), aprec), ycentera); //screen edge max     

                // The BigRat workers add the numerators of xlefta, ytopa and tempd directly, so
                // all three must end up with one dp. This block raises the smaller dp to the
                // larger and multiplies that numerator by 2 to the power of the difference.
                // Example: xlefta.dp 10 and ytopa.dp 7 give ytopa.n times 8 and ytopa.dp 10.
                if (xlefta.dp != ytopa.dp)
                {
                    if (xlefta.dp > ytopa.dp)
                    {
                        ytopa.n = ytopa.n * BigInteger.Pow(2, xlefta.dp - ytopa.dp);
                        ytopa.dp = xlefta.dp;
                    }
                    else
                    {
                        xlefta.n = xlefta.n * BigInteger.Pow(2, ytopa.dp - xlefta.dp);
                        xlefta.dp = ytopa.dp;
                    }
                }

                    // tempd.dp is then set to xlefta.dp, whichever direction that moves it. If
                    // tempd.dp was lower, its numerator is multiplied by 2 to the gap; if it was
                    // higher, the numerator is divided, and BigInteger division drops the low
                    // bits. Example: tempd.dp 12 and xlefta.dp 10 divide tempd.n by 4.
                    int temp1 = xlefta.dp;
                    int temp2 = tempd.dp;
                    tempd.dp = temp1;
                    if (temp1 > temp2)
                    {
                        tempd.n = tempd.n * BigInteger.Pow(2, temp1 - temp2);
                    }
                    else
                    {
                        tempd.n = tempd.n / BigInteger.Pow(2, temp2 - temp1);
                    }
                
                

               
            
            }

          
            /////Additional equations/////

            if (equation > 2)
            {
                // Equations above 2 share one generic kernel per precision. That kernel takes the
                // equation number and a float parameter array, and count sizes the array for the
                // equations that fill it element by element.
                int count = 1;
                if (equation == 5)
                    count = 4;
                if (equation == 7)
                    count = 5;
                if (equation == 9)
                    count = 2;

                // For equations 5 and 7 the new array is replaced by a reference to polynomial or
                // globals.lambdas, so those arrays are passed as they are and count has no effect.
                // Equations with no case below get a one-element array left at 0.
                float[] variables = new float[count];
                if (equation ==4)  variables[0] = power;
                if (equation == 6) variables[0] = power;
                if (equation == 5) variables = polynomial;
                if (equation == 7) variables = globals.lambdas;
                if (equation == 9)
                {
                    // Equation 9 passes globals.cx and globals.cy as its two parameters.
                    variables[0] = globals.cx;
                    variables[1] = globals.cy;
                }


                /////IMAGE ITERATE/////

                if (prec == 0) //float
                {
                    // All Thread objects are built first and started afterwards in the foreach.
                    // After that the method returns without waiting for them.
                    List<Thread> threadList3 = new List<Thread>(threads);
                    for (int thread = 0; thread < threads; ++thread)
                    {

                        // proc2 copies the loop variable so each lambda captures its own worker
                        // index. A C# for-loop variable is shared across iterations, so capturing
                        // `thread` directly would let the lambdas see a later value.
                        int proc2 = thread;

                        threadList3.Add(new Thread(() =>
                        {
                            // thread_done[proc2] is 0 while this worker runs and becomes 1 once it
                            // has left its loop, whether it finished or was cancelled.
                            thread_done[proc2] = 0;
                            uint it2;

                            // Columns are dealt out round robin: worker proc2 takes columns proc2,
                            // proc2 + threads, proc2 + 2*threads and so on. With threads 4, worker
                            // 1 takes 1, 5, 9 and so on. Every column is reached only if smaxt *
                            // threads + proc2 gets to smax - 1.
                            for (short a = 0; a <= smaxt; a++)
                            {
                                // a3 is computed as a short, so column indexes must fit in a
                                // short.
                                short a3 = (short)(a * threads + proc2);

                                // This test guards the last round, where a * threads + proc2 can
                                // run past the final column.
                                if (a3 < smax)
                                {
                                    // cr carries the real (x) coordinate and ci the imaginary (y)
                                    // one. Samples are scl * 8 apart, one per 8x8 pixel block.
                                    float cr = a3 * scl * 8 + xleft;

                                    // Each column's rows run from 0 to smay - 1, so a worker
                                    // writes whole columns and no two workers write the same smarr
                                    // or medarr entry.
                                    for (short b = 0; b < smay; ++b)
                                    {
                                        // ci falls as b rises because screen rows go down while
                                        // the imaginary axis goes up. Row 0 sits at ytop.
                                        float ci = -b * scl * 8 + ytop;
                                        // Worked example: with scl 0.005, xleft -2.5 and ytop 1.5,
                                        // sample a3 2, b 3 gives cr = -2.5 + 0.08 = -2.42 and ci =
                                        // 1.5 - 0.12 = 1.38.
                                        it2 = checkpointmulti(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        // Each count is written to three places: smarr by column
                                        // and row, medarr flattened as a3 * smay + b, and bgarr at
                                        // the block's corner pixel at full resolution. With smay
                                        // 100, a3 3 and b 7, the writes go to medarr[307] and
                                        // bgarr[24, 56].
                                        smarr[a3, b] = (int)it2;
                                        medarr[a3 * smay + b] = it2;
                                        bgarr[a3 * 8, b * 8] = it2;

                                    }
                                }

                                // cancel_all is checked once per column, so a worker finishes its
                                // current column before stopping. Setting a to smaxt + 1 ends the
                                // loop after the a++ in the header.
                                if (cancel_all == 1)
                                {
                                    a = (short)(smaxt + 1);
                                }
                            }

                            thread_done[proc2] = 1;
                            // Interlocked.Increment stops concurrent finishes from losing a count,
                            // so threadfinish grows by exactly one per worker that ends.
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    // Thread objects are foreground by default, so a running worker keeps the
                    // process alive until it ends.
                    foreach (Thread thread in threadList3)
                    {
                        thread.Start();
                    }
                }

                else if (prec == 1) //double
                {
                    // Same layout as the float generic branch, using the edges xleftd and ytopd
                    // and the kernel checkpointmultid.
                    List<Thread> threadList3 = new List<Thread>(threads);
                    for (int thread = 0; thread < threads; ++thread)
                    {

                        int proc2 = thread;

                        threadList3.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            uint it2;

                            for (short a = 0; a <= smaxt; a++)
                            {
                                short a3 = (short)(a * threads + proc2);

                                if (a3 < smax)
                                {
                                    // cr is computed in double from the double left edge, so
                                    // columns far from the edge keep double spacing.
                                    double cr = a3 * scl * 8 + xleftd;

                                    for (short b = 0; b < smay; ++b)
                                    {
                                        double ci = -b * scl * 8 + ytopd;
                                        // The equation number and the shared variables array go to
                                        // the double generic kernel unchanged.
                                        it2 = checkpointmultid(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        smarr[a3, b] = (int)it2;
                                        medarr[a3 * smay + b] = it2;
                                        bgarr[a3 * 8, b * 8] = it2;

                                    }
                                }

                                if (cancel_all == 1)
                                {
                                    a = (short)(smaxt + 1);
                                }
                            }

                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (Thread thread in threadList3)
                    {
                        thread.Start();
                    }
                }

                else if (prec == 2) //triple
                {
                    // The Triple generic branch reads globals.xleftt and globals.ytopt, which are
                    // set only in the prec 2 setup.
                    List<Thread> threadList3 = new List<Thread>(threads);
                    for (int thread = 0; thread < threads; ++thread)
                    {

                        int proc2 = thread;

                        threadList3.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            uint it2;

                            for (short a = 0; a <= smaxt; a++)
                            {
                                short a3 = (short)(a * threads + proc2);

                                if (a3 < smax)
                                {
                                    // Only the offset from the edge passes through double. The
                                    // edge keeps its Triple digits, so the precision of the sum
                                    // comes from the edge.
                                    Triple.Trip cr = (Triple.Trip)(double)(a3 * scl * 8) + globals.xleftt;

                                    for (short b = 0; b < smay; ++b)
                                    {
                                        Triple.Trip ci = (Triple.Trip)(double)(-b * scl * 8) + globals.ytopt;
                                        // checkpointmultit receives Triple coordinates together
                                        // with the float parameter array.
                                        it2 = checkpointmultit(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        smarr[a3, b] = (int)it2;
                                        medarr[a3 * smay + b] = it2;
                                        bgarr[a3 * 8, b * 8] = it2;

                                    }
                                }

                                if (cancel_all == 1)
                                {
                                    a = (short)(smaxt + 1);
                                }
                            }

                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (Thread thread in threadList3)
                    {
                        thread.Start();
                    }

                }

                else if (prec > 2) //quad
                {
                    // prec above 2 covers both 3 and 4 and uses the Quadruple edges. For prec 4
                    // those edges came from the Quadruple setup, because equation is above 2 here.
                    List<Thread> threadList3 = new List<Thread>(threads);
                    for (int thread = 0; thread < threads; ++thread)
                    {

                        int proc2 = thread;

                        threadList3.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            uint it2;

                            for (short a = 0; a <= smaxt; a++)
                            {
                                short a3 = (short)(a * threads + proc2);

                                if (a3 < smax)
                                {
                                    // As in the Triple branch, the small offset passes through
                                    // double and the Quadruple edge carries the extra digits.
                                    Quadruple cr = (Quadruple)(double)(a3 * scl * 8) + globals.xleftq;

                                    for (short b = 0; b < smay; ++b)
                                    {
                                        Quadruple ci = (Quadruple)(double)(-b * scl * 8) + globals.ytopq;
                                        it2 = checkpointmultiq(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        smarr[a3, b] = (int)it2;
                                        medarr[a3 * smay + b] = it2;
                                        bgarr[a3 * 8, b * 8] = it2;

                                    }
                                }

                                if (cancel_all == 1)
                                {
                                    a = (short)(smaxt + 1);
                                }
                            }

                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (Thread thread in threadList3)
                    {
                        thread.Start();
                    }

                }


            }

            else if (equation == 0 && prec == 0) //mandelbrot float
            {
                // Equation 0 in float uses the dedicated checkpoint kernel with no parameter
                // array. The worker layout matches the generic branches.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                float cr = a3 * scl * 8 + xleft;

                                for (short b = 0; b < smay; ++b)
                                {
                                    float ci = -b * scl * 8 + ytop;
                                    // checkpoint receives the escape limit and the squared escape
                                    // radius, and its count is stored unchanged in all three
                                    // arrays.
                                    it2 = checkpoint(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }

                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 0 && prec == 1) //mandelbrot double
            {
                // Double branch for equation 0, using kernel checkpointdouble and edges xleftd and
                // ytopd.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                double cr = a3 * scl * 8 + xleftd;

                                for (short b = 0; b < smay; ++b)
                                {
                                    double ci = -b * scl * 8 + ytopd;
                                    it2 = checkpointdouble(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 0 && prec == 2 && !globals.perturb) //mandelbrot TRIPLE
            {
                // This branch runs only while globals.perturb is off. With prec 2 and perturb on,
                // no later branch matches, and the method returns without starting workers.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);
                            
                            if (a3 < smax)
                            {
                                Triple.Trip cr = (Triple.Trip)(double)(a3 * scl * 8) + globals.xleftt;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Triple.Trip ci = (Triple.Trip)(double)(-b * scl * 8) + globals.ytopt;
                                    it2 = checkpointTrip(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 0 && prec == 3 && !globals.perturb) //mandelbrot QUADRUPLE
            {
                // Without perturbation, each block's sample point is evaluated directly with
                // checkpointQuadruple.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                Quadruple cr = (Quadruple)(double)(a3 * scl * 8) + globals.xleftq;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Quadruple ci = (Quadruple)(double)(-b * scl * 8) + globals.ytopq;
                                    it2 = checkpointQuadruple(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }
            else if (equation == 0 && prec == 3 && globals.perturb) //mandelbrot QUADRUPLE with series approximation
            {

                // Perturbation branch: the block's sample point is iterated in Quadruple as a
                // reference. The 64 pixels of its 8x8 block follow as double offsets from it
                // through a third-order series, so one Quadruple orbit stands in for the whole
                // block.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;
                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;

                        // n is -3, so shiftx holds -3*scl up to 4*scl, eight pixel offsets with
                        // the reference at index 3 inside the block. Example: scl 0.01 gives
                        // -0.03, -0.02, up to 0.04.
                        int n = -3;
                        double[] shiftx = new double[8];

                        for (int i = 0; i < 8; ++i)
                        {
                            shiftx[i] = (i + n) * scl;
                        }
                        

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                // The reference point is the block's sample point, built the same
                                // way as in the plain Quadruple branch.
                                Quadruple cr = (Quadruple)(double)(a3 * scl * 8) + globals.xleftq;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Quadruple ci = (Quadruple)(double)(-b * scl * 8) + globals.ytopq;

                                    // These per-block arrays are allocated fresh for every sample.
                                    // xs starts all zero, and zero marks a pixel that has not
                                    // escaped.
                                    double[,] dx = new double[8, 8];
                                    double[,] dy = new double[8, 8];
                                    uint[,] xs = new uint[8, 8];



                                    int it2 = 64; //Escaped squares counter. If it hits 0, the whole square escaped

                                    // With d1 at 1 and d2 and d3 at 0, the first update gives d1 =
                                    // 2z + 1, d2 = 1 and d3 = 0.
                                    double d1x = 1; //series coefficients: first, second and third order terms (real and imaginary parts)
                                    double d1y = 0;
                                    double d2x = 0;
                                    double d2y = 0;
                                    double d3x = 0;
                                    double d3y = 0;
                                    // dx[i, j] and dy[i, j] start at the offsets of pixel (i, j):
                                    // the row index i sets the real part and the column index j
                                    // sets the imaginary part.
                                    for (int i = 0; i < 8; i++)
                                    {
                                        for (int j = 0; j < 8; j++)
                                        {
                                            dx[i, j] = shiftx[i];
                                            dy[i, j] = shiftx[j];
                                        }
                                    }


                                    // The reference takes at most escape_iter / 2 steps. With
                                    // escape_iter 1000 the loop runs at most 500 steps, and pixels
                                    // still unescaped then keep xs at 0.
                                    uint largeIt = 0; //iteration counter of the reference point
                                    Quadruple x0 = cr;
                                    Quadruple y0 = ci;
                                    for (uint k = escape_iter / 2 ; largeIt < k; ++largeIt)
                                    {
                                        // One Quadruple step z = z^2 + c of the reference. temp
                                        // holds the new real part so that y0 is computed from the
                                        // old x0.
                                        Quadruple temp = x0 * x0 - y0 * y0 + cr;
                                        y0 = x0 * y0 * (Quadruple)2 + ci;
                                        x0 = temp;
                                        // The new reference value is rounded to double, and the
                                        // series and per-pixel terms below run in double from
                                        // here.
                                        double xd = (double)x0;
                                        double yd = (double)y0;
                                        // Complex recurrences using the just-updated reference z:
                                        // d1 becomes 2*z*d1 + 1, d2 becomes 2*z*d2 + d1^2, and d3
                                        // becomes 2*z*d3 + 2*d1*d2. Every New value is computed
                                        // from the old coefficients before any is overwritten,
                                        // which is why temporaries are used.
                                        double d1xNew = 2 * (xd * d1x - yd * d1y) + 1;
                                        double d1yNew = 2 * (xd * d1y + yd * d1x);
                                        double d2xNew = 2 * (xd * d2x - yd * d2y) + d1x * d1x - d1y * d1y;
                                        double d2yNew = 2 * (xd * d2y + yd * d2x) + 2 * d1y * d1x;
                                        double d3xNew = 2 * (xd * d3x - yd * d3y) + 2 * (d1x * d2x - d1y * d2y);
                                        double d3yNew = 2 * (xd * d3y + yd * d3x) + 2 * (d1y * d2x + d1x * d2y);
                                        d1x = d1xNew;
                                        d1y = d1yNew;
                                        d2x = d2xNew;
                                        d2y = d2yNew;
                                        d3x = d3xNew;
                                        d3y = d3yNew;
                                        // Only pixels whose xs is still 0 are updated, so an
                                        // escaped pixel keeps the value recorded at its first
                                        // escape.
                                        for (int i = 0; i < 8; ++i)
                                        {//row
                                            for (int j = 0; j < 8; ++j)
                                            {//column
                                                if (xs[i, j] == 0)
                                                { //if each neighbor hasn't escaped yet
                                                    // ddx, ddy is the complex square of the offset d =
                                                    // shiftx[i] + shiftx[j]·i, and dddx, dddy is its
                                                    // cube, formed as the square times d.
                                                    double ddx = shiftx[i] * shiftx[i] - shiftx[j] * shiftx[j];
                                                    double ddy = 2 * shiftx[i] * shiftx[j];
                                                    double dddx = ddx * shiftx[i] - ddy * shiftx[j];
                                                    double dddy = ddx * shiftx[j] + ddy * shiftx[i];
                                                    // dnew is d1*d + d2*d^2 + d3*d^3 in complex
                                                    // arithmetic, the series estimate of this pixel's
                                                    // distance from the reference.
                                                    double dnewx = d1x * shiftx[i] - d1y * shiftx[j] + d2x * ddx - d2y * ddy + d3x * dddx - d3y * dddy; //from taylor series of transition function
                                                    double dnewy = d1x * shiftx[j] + d1y * shiftx[i] + d2x * ddy + d2y * ddx + d3x * dddy + d3y * dddx;
                                                    // dx and dy also advance by 2*z*d + d^2 + offset. AA
                                                    // holds the new real part so that the imaginary
                                                    // update still reads the old dx.
                                                    double AA = 2 * (xd * dx[i, j] - yd * dy[i, j]) + dx[i, j] * dx[i, j] - dy[i, j] * dy[i, j] + shiftx[i];
                                                    dy[i, j] = 2 * (xd * dy[i, j] + yd * dx[i, j]) + 2 * dx[i, j] * dy[i, j] + shiftx[j];
                                                    dx[i, j] = AA;
                                                    // The pixel's value is the reference plus the series
                                                    // offset, and its squared modulus is tested against
                                                    // escape_value_sq converted to float.
                                                    double zx = xd + dnewx;
                                                    double zy = yd + dnewy;
                                                    double radius = zx * zx + zy * zy;
                                                    if (radius > (float)escape_value_sq)
                                                    { //If point has escaped
                                                        it2--;    //some pixel escaped
                                                        // The escape count is packed as (steps + 1) * 2500
                                                        // plus a fraction vv in 2500ths from the log
                                                        // smoothing. Example: escape at largeIt 9 with vv
                                                        // 1200 gives 10 * 2500 + 1200 = 26200; with vv -300
                                                        // it gives 25000 - 300 = 24700.
                                                        uint escapeIt = largeIt + 1;
                                                        int vv = (int)((1 - Math.Log(Math.Log(radius) * 0.5) * rln2) * 2500); //the log math is a smoothing technique (bandless coloring)
                                                        if (vv > 0) {
                                                            escapeIt = escapeIt * 2500 + (uint)vv;
                                                        }
                                                        else
                                                        {
                                                            escapeIt *= 2500;
                                                            // When subtracting the negative fraction would leave
                                                            // 0 or less, the value becomes 1 instead. Example:
                                                            // step count 1 with vv -3000 gives 2500, which is
                                                            // not above 3000, so the value is 1.
                                                            if (escapeIt > (uint)(-vv)) escapeIt -= (uint)(-vv);
                                                            else if (escapeIt != 0) escapeIt = 1;//can't be 0, the expected result for noescape
                                                        }
                                                        xs[i, j] = escapeIt; //track when each pixel escapes
                                                        // Once all 64 pixels have escaped, largeIt is set to
                                                        // k. After the ++ in the for header it becomes k +
                                                        // 1, so the loop ends once this step's remaining
                                                        // inner loops finish.
                                                        if (it2 <= 0)
                                                        {
                                                            largeIt = k; //stops the for loop if every pixel escaped
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // This loop copies the block into bgarr. y selects the
                                    // full-resolution column through guess = a3*8 + y - 3, so
                                    // block a3 2 covers columns 13 to 20. Pixels outside
                                    // 0..xres_max are dropped, which trims blocks at the image
                                    // edges.
                                    for (int y = 0; y < 8; ++y)
                                    {
                                        int guess = a3 * 8 + y + n;
                                        if (guess >= 0 && guess <= xres_max)
                                        {
                                            for (int x = 0; x < 8; ++x)
                                            {
                                                // Columns are written in reverse. The imaginary
                                                // offset shiftx[x] grows upward, but the screen row
                                                // index grows downward (ci falls as b rises). So x =
                                                // 7 lands at b*8 - 3 and x = 0 lands at b*8 + 4.
                                                int guess2 = b * 8 + (8 - x - 1) + n;
                                                if (guess2 >= 0 && guess2 <= yres_max)
                                                {
                                                    bgarr[guess, guess2] = xs[y, x];
                                                }
                                            }
                                        }
                                    }
                                    // smarr and medarr take xs[4, 4], the pixel whose offsets are
                                    // both shiftx[4] = scl. In bgarr that pixel lands at column
                                    // a3*8 + 1, row b*8.
                                    smarr[a3, b] = (int)xs[1 - n, 1 - n];
                                    medarr[a3 * smay + b] = xs[1 - n, 1 - n];
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }
                        // Completion is signalled the same way as in the other branches.
                        thread_done[proc2] = 1; Interlocked.Increment(ref threadfinish);
                    }));
                   
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
                }

            else if (equation == 0 && prec == 4) //mandelbrot BIGRATIONAL
            {
                // In the BigRat branch for equation 0, each sample is built from integer
                // numerators, so the per-sample work before the kernel is an exact BigInteger
                // multiply and add.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;
                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                // cr and ci are numerators only. They are paired with tempd.dp
                                // when the BigRat is built, which relies on xlefta, ytopa and tempd
                                // sharing one dp.
                                BigInteger cr = BigInteger.Multiply(tempd.n, a3) + xlefta.n;

                                for (short b = 0; b < smay; ++b)
                                {
                                    // ci uses -b so rows go downward from ytopa, as in the other
                                    // branches. Example: tempd.n 5, ytopa.n 100 and b 3 give
                                    // numerator 85 at dp tempd.dp.
                                    BigInteger ci = BigInteger.Multiply(tempd.n, -b) + ytopa.n;
                                    // Both BigRats are built with tempd.dp. This is valid only
                                    // because the setup gave xlefta, ytopa and tempd the same dp.
                                    it2 = checkpointBigRat(new BigRat(cr, tempd.dp), new BigRat(ci, tempd.dp), escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }

                

                
            }


            else if (equation == 1 && prec == 0) //z^N + c float
            {
                // Float branch for z^N + c: kernel checkpoint2 also receives power.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);
                            
                            if (a3 < smax)
                            {
                                float cr = a3 * scl * 8 + xleft;

                                for (short b = 0; b < smay; ++b)
                                {
                                    float ci = -b * scl * 8 + ytop;
                                    it2 = checkpoint2(cr, ci, escape_iter, escape_value_sq, power);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }

                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 1 && prec == 1) //z^N + c double
            {
                // Double branch for z^N + c: kernel checkpointdouble2 receives power.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;
                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);
                            
                            if (a3 < smax)
                            {
                                double cr = a3 * scl * 8 + xleftd;

                                for (short b = 0; b < smay; ++b)
                                {
                                    double ci = -b * scl * 8 + ytopd;
                                    it2 = checkpointdouble2(cr, ci, escape_iter, escape_value_sq, power);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 1 && prec == 2) //z^N + c TRIPLE
            {
                // Triple branch for z^N + c using checkpointTrip2. Unlike equation 0, this branch
                // does not test globals.perturb.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;


                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);
                            
                            if (a3 < smax)
                            {
                                Triple.Trip cr = (Triple.Trip)(double)(a3 * scl * 8) + globals.xleftt;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Triple.Trip ci = (Triple.Trip)(double)(-b * scl * 8) + globals.ytopt;
                                    it2 = checkpointTrip2(cr, ci, escape_iter, escape_value_sq, power);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 1 && prec == 3) //z^N + c QUADRUPLE
            {
                // Quadruple branch for z^N + c using checkpointQuadruple2. It has no perturbation
                // path.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;


                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                Quadruple cr = (Quadruple)(double)(a3 * scl * 8) + globals.xleftq;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Quadruple ci = (Quadruple)(double)(-b * scl * 8) + globals.ytopq;
                                    it2 = checkpointQuadruple2(cr, ci, escape_iter, escape_value_sq, power);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }
            else if (equation == 1 && prec == 4 ) //z^N + c BIGRATIONAL
            {
                // BigRat branch for z^N + c. Samples are built exactly as in the equation 0 BigRat
                // branch, and power is passed to checkpointBigRat2.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;
                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

                            if (a3 < smax)
                            {
                                BigInteger cr = BigInteger.Multiply(tempd.n, a3) + xlefta.n;

                                for (short b = 0; b < smay; ++b)
                                {
                                    BigInteger ci = BigInteger.Multiply(tempd.n, -b) + ytopa.n;
                                    it2 = checkpointBigRat2(new BigRat(cr, tempd.dp), new BigRat(ci, tempd.dp), escape_iter, escape_value_sq, power);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }
            else if (equation == 2 && prec == 0) //sin(z) + c float
            {
                // Float branch for sin(z) + c, using checkpoint3 with no extra parameter.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;
                    
                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;

                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);
 
                            if (a3 < smax)
                            {
                                float cr = a3 * scl * 8 + xleft;

                                for (short b = 0; b < smay; ++b)
                                {
                                    float ci = -b * scl * 8 + ytop;
                                    it2 = checkpoint3(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;

                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 2 && prec == 1) //sin(z) + c double
            {
                // Double branch for sin(z) + c, using checkpointdouble3.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {
                    int proc2 = thread;
                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;


                        for (short a = 0; a <= smaxt; a++)

                        {
                            short a3 = (short)(a * threads + proc2);
                            
                            if (a3 < smax)
                            {
                                double cr = a3 * scl * 8 + xleftd;

                                for (short b = 0; b < smay; ++b)
                                {
                                    double ci = -b * scl * 8 + ytopd;
                                    it2 = checkpointdouble3(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                           

                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }

                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 2 && prec == 2) //sin(z) + c triple
            {
                // Triple branch for sin(z) + c, using checkpointTrip3 with the Triple edges.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;


                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);

 
                            if (a3 < smax)
                            {
                                Triple.Trip cr = (Triple.Trip)(double)(a3 * scl * 8) + globals.xleftt;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Triple.Trip ci = (Triple.Trip)(double)(-b * scl * 8) + globals.ytopt;
                                    it2 = checkpointTrip3(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                    }
                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            else if (equation == 2 && (prec == 3 || prec == 4)) //sin(z) + c QUAD
            {
                // Precision 4 also uses the Quadruple kernel for sin(z) + c, matching the
                // Quadruple setup chosen for equation 2 above.
                List<Thread> threadList3 = new List<Thread>(threads);
                for (int thread = 0; thread < threads; ++thread)
                {

                    int proc2 = thread;

                    threadList3.Add(new Thread(() =>
                    {
                        thread_done[proc2] = 0;
                        uint it2 = 50;


                        for (short a = 0; a <= smaxt; a++)
                        {
                            short a3 = (short)(a * threads + proc2);


                            if (a3 < smax)
                            {
                                Quadruple cr = (Quadruple)(double)(a3 * scl * 8) + globals.xleftq;

                                for (short b = 0; b < smay; ++b)
                                {
                                    Quadruple ci = (Quadruple)(double)(-b * scl * 8) + globals.ytopq;
                                    // The checkpointQuadruple3 result is stored in the three
                                    // arrays like in every other branch.
                                    it2 = checkpointQuadruple3(cr, ci, escape_iter, escape_value_sq);
                                    smarr[a3, b] = (int)it2;
                                    medarr[a3 * smay + b] = it2;
                                    bgarr[a3 * 8, b * 8] = it2;
                                }
                            }
                            if (cancel_all == 1)
                            {
                                a = (short)(smaxt + 1);
                            }
                        }
                        thread_done[proc2] = 1;
                        Interlocked.Increment(ref threadfinish);
                    }));
                }
                // Once these threads start, the method reaches its end and returns, with the
                // workers still running.
                foreach (Thread thread in threadList3)
                {
                    thread.Start();
                }
            }

            
        }

        	
        
    }
} //ENDS MAIN FORM NAMESPACE
