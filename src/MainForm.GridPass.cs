/*
 * Computes iteration results for the pixels on the lines of an 8-pixel grid, apart from the
 * crossings where both coordinates are multiples of 8, and stores them in bgarr. The work is split
 * over threads worker threads that keep running after this method returns. equation picks the
 * formula family and prec the number type, and each branch builds the same kind of worker: a first
 * pass down columns 0, 8, 16 and so on at the rows that are not multiples of 8, then a second pass
 * along rows 0, 8, 16 and so on at the columns that are not multiples of 8. The shared grid table
 * lists those off-grid coordinates in rising order, and workers take its entries interleaved by
 * worker index, so no cell is written twice and no lock is taken. Workers read view fields such as
 * scl, escape_iter and the corner for the current prec while they run, check cancel_all once per
 * line, and report the end through their thread_done slot and the threadfinish counter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Threading;
using System.Windows.Forms;
using Triple;

namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Starts the grid pass for the current equation and prec. It shows a new bitmap, builds
        /// the list of off-grid coordinates, then creates and starts threads workers. Nothing is
        /// awaited, so the method returns as soon as the last Start call is made. Workers report
        /// completion only through thread_done and threadfinish.
        /// </summary>
        private async void PlotMe_part2()
        {
            // The bitmap is sized by smax and smay, while the workers' loops are bounded by
            // winsizex and winsizey. Nothing in this method draws into the new bitmap; it is
            // handed to pictureBox1 as it is.
            Bitmap mandelbrot = new Bitmap(smax, smay);  //holds it


            // replot_small runs to completion on the calling thread before the grid table is
            // rebuilt and before any worker is created, so nothing it does overlaps the grid pass.
            replot_small();


            // Assigning Image invalidates the picture box, and the Update call below repaints the
            // invalid area at once instead of waiting for the message loop, so the new image is on
            // screen before any worker starts.
            pictureBox1.Image = mandelbrot;
            pictureBox1.Update();

            // grid values grow by about 8/7 per entry, so 8/9 of the width in entries is a bit
            // more than the 7/8 needed to reach the far edge: 900 gives 800, and entry 799 already
            // gives 914, past column 899. The product comes first, as 8 * (50 / 9) = 40 entries
            // would stop short of column 49.
            gridxl = (ushort)(8 * winsizex / 9);
            // gridyl is sized the same way for rows: a height of 600 gives 533 entries, and entry
            // 532 (7 * 76) already gives 609, past row 599. The row lookups read the same table
            // that is filled from gridxl below.
            gridyl = (ushort)(8 * winsizey / 9);

            Array.Clear(grid, 0, 500);
            // The table is filled past index gridxl because workers read beyond it. The highest
            // index a column lookup reaches is (gridxl / threads) * threads + threads - 1, which
            // is 803 for gridxl 800 and 4 threads. Values past the window edge are dropped by the
            // workers' own bounds checks.
            for (int i = 0; i < gridxl * 2 - 1; i++)
            {
                // For i = 7m + r with r from 0 to 6, the value is 8m + 1 + floor(8r / 7), so each
                // block of 7 indices yields the 7 values in one block of 8 that are not multiples
                // of 8. Indices 0 to 6 give 1 to 7, 7 gives 9, and 14 gives 17. The values rise
                // strictly, so the table has no duplicates, and grid lines themselves never appear
                // in it.
                grid[i] = (ushort)(((Double)(i) * 8.0 / 7.0 + 1.0));
            }

            #region mandelbrot
            // equation selects the formula, and prec selects the number type: 0 float, 1 double, 2
            // Trip, 3 Quadruple, 4 BigRat. Each number type reads its own top-left corner fields
            // (xleft/ytop, xleftd/ytopd, globals.xleftt/ytopt, globals.xleftq/ytopq; the BigRat
            // branches build xlefta/ytopa from xcentera/ycentera), so only the pair for the
            // current prec must be up to date. For this equation and for z^N + c, any prec
            // outside 0 to 4 starts no worker.
            if (equation == 0)
            {
                // In the float branch each worker declares only i and j as ushort counters, so
                // they change roles between the passes: in the first pass i counts columns and j
                // is reused for the row, and in the second j counts rows and i holds the row
                // pixel.
                if (prec == 0)
                {
                    // All workers are created before any is started. A capacity of threads also
                    // means that threads of 0 creates and starts nothing, and threadfinish is not
                    // touched at all in that case.
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        // A for statement's loop variable is one variable shared by all
                        // iterations, so each lambda captures this per-iteration copy. Capturing
                        // yo itself would let each worker see whatever yo holds when it runs,
                        // which after the loop is threads, not its own index.
                        var proc2 = yo;
                        // new Thread creates a foreground thread, so an unfinished worker keeps
                        // the process alive after the form closes until it returns, which happens
                        // early only through cancel_all.
                        testos0.Add(new Thread(() =>
                        {
                            // Each worker writes only its own thread_done slot: 0 while running,
                            // 1 once both passes are done or cancelled.
                            thread_done[proc2] = 0;
                            float cr, ci;
                            ushort i, j;
                            // threadproc reverses the worker index for the second pass. With 4
                            // threads, worker 0 takes the column entries at indices 3, 7, 11 and
                            // so on, and worker 3 those at 0, 4, 8.
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            // The bound includes winsizex / 8, so a width of 900 gives a last
                            // column of 896 (i = 112). A width of 800 would give column 800 at i =
                            // 100, which the check below drops.
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Column 0 maps to xleft, and x rises by scl per pixel.
                                    cr = scl * j + xleft;

                                    // The loop runs gridyl / threads + 1 times and takes table
                                    // entries proc2, proc2 + threads and so on, so each off-grid
                                    // row goes to exactly one worker. With 4 threads, worker 1
                                    // gets rows 2, 6, 11 and 15 from indices 1, 5, 9 and 13.
                                    for (ushort k = 0; k <= (gridyl / threads); k++)
                                    {
                                        // j is reused here for the row, overwriting the column
                                        // stored in it above. cr was already computed from it, and
                                        // the store below uses i * 8 for the column, so the loss
                                        // of the column value is absorbed.
                                        j = grid[(k * threads) + proc2];
                                        // Entries past the bottom edge come from the overshoot of
                                        // the index range past gridyl and are skipped here without
                                        // a write.
                                        if (j < winsizey)
                                        {
                                            // Row 0 maps to ytop, and y falls by scl per row, so
                                            // row 100 with scl 0.01 is ytop - 1.0.
                                            ci = -scl * j + ytop;
                                            // Nothing in the worker catches exceptions. If this
                                            // call throws, .NET ends the process, and threadfinish
                                            // is never raised for this worker.
                                            // bgarr is indexed as [x, y].
                                            bgarr[i * 8, j] = checkpoint(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                // Cancellation is checked once per column, after that column's
                                // rows are all written. Setting i past the bound ends the loop
                                // after the increment. The second pass still starts and completes
                                // row 0 before it reaches its own check.
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }

                            // Second pass. Here i holds the row pixel (j * 8), and the int k
                            // declared inside holds the column, the reverse of the first pass's
                            // roles.
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                i = (ushort)(j * 8);
                                if (i < winsizey)
                                {
                                    // y stays fixed for the whole row, so only cr changes from
                                    // point to point in the inner loop.
                                    ci = -scl * i + ytop;


                                    // Columns come from entries threadproc, threadproc + threads
                                    // and so on. With 4 threads, worker 1 has threadproc 2 and
                                    // gets columns 3, 7 and 12 from indices 2, 6 and 10.
                                    for (int w = 0; w <= (gridxl / threads); w++)
                                    {
                                        int k = grid[(w * threads) + threadproc];
                                        if (k < winsizex)
                                        {
                                            cr = scl * k + xleft;

                                            // This pass writes only cells whose row is a multiple
                                            // of 8 and whose column is not, while the first pass
                                            // wrote the opposite, so the two passes never write
                                            // the same bgarr cell.
                                            bgarr[k, i] = checkpoint(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // The slot is set before the counter is raised, so once threadfinish
                            // counts this worker its slot already reads 1. Since the slot is set
                            // to 0 only when the worker body begins, it keeps its previous value
                            // between Start and that line.
                            thread_done[proc2] = 1;
                            // Interlocked makes increments from workers that finish at the same
                            // moment all count. This method never resets threadfinish, so the
                            // count is added to whatever the field held when the method was
                            // called.
                            Interlocked.Increment(ref threadfinish);

                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        // Workers may begin in any order and run concurrently with each other and
                        // with the UI thread; the method does not join them, so it can return
                        // while all of them are still running.
                        runit.Start();
                    }
                }
                else if (prec == 1)
                {

                    // Same two passes in double, reading xleftd and ytopd. Here j keeps the column
                    // and k the row, so the store uses j directly.
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            // Same completion protocol as the float branch: 0 in this worker's
                            // slot while running, 1 at the end, then the shared counter is raised.
                            thread_done[proc2] = 0;
                            double cr, ci;
                            // Unlike the float branch, a separate ushort k holds the row in the
                            // first pass and the row pixel in the second, so j keeps the column
                            // and i keeps the column from the table.
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);


                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // The step is the same scl as in the float branch, added to
                                    // the double corner. With xleftd -2.0 and scl 0.005, column 8
                                    // gives cr = -1.96.
                                    cr = scl * j + xleftd;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        // Rows are shared out exactly as in the float branch:
                                        // entry index w * threads + proc2, one worker per off-grid
                                        // row.
                                        k = grid[(w * threads) + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + ytopd;
                                            // Cells are stored as [column, row], the same layout
                                            // the float branch writes with [i * 8, j].
                                            bgarr[j, k] = checkpointdouble(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }




                            // The second pass visits rows 0, 8, 16 and so on, with the same cancel
                            // check after each full row.
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + ytopd;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // The column comes from the reversed worker index
                                        // threadproc, as in the float branch, so worker 0 starts
                                        // at entry threads - 1.
                                        i = grid[(w * threads) + threadproc];
                                        if (i < winsizex)
                                        {

                                            cr = scl * i + xleftd;

                                            // Writes only cells on rows that are multiples of 8,
                                            // so these writes never meet the first pass's cells.
                                            bgarr[i, k] = checkpointdouble(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }




                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Same layout using Trip values, with globals.xleftt and globals.ytopt as the
                    // coordinates of pixel (0, 0).
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            // cr and ci are Trip values built from the float-branch step scl and
                            // the Trip corner. Each point's pair is computed afresh from the
                            // corner, not accumulated, so rounding does not build up along a line.
                            Trip cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + globals.xleftt;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        // Same index as the float branch written without
                                        // parentheses; multiplication binds tighter than addition,
                                        // so the entry read is identical.
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopt;
                                            // checkpointTrip gets the same escape_iter and
                                            // escape_value_sq fields as the other types, read at
                                            // each call.
                                            bgarr[j, k] = checkpointTrip(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }




                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopt;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // threadproc again gives the reversed share of column
                                        // entries for this second pass.
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {

                                            cr = scl * i + globals.xleftt;

                                            bgarr[i, k] = checkpointTrip(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }

                            // Same order as the other branches: slot first, then the shared
                            // counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 3)
                {
                    // Same layout using Quadruple values, with globals.xleftq and globals.ytopq as
                    // the coordinates of pixel (0, 0).
                    List<Thread> threads1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        threads1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            // cr and ci are Quadruple values built from globals.xleftq and
                            // globals.ytopq, which must be current when prec is 3; the other
                            // corner pairs are not read here.
                            Quadruple cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + globals.xleftq;
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        // Row entries are interleaved by proc2 as in the other
                                        // number types, so the Quadruple branch divides the work
                                        // identically.
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopq;
                                            // Each Quadruple point is passed to
                                            // checkpointQuadruple with the same escape limits as
                                            // the other types.
                                            bgarr[j, k] = checkpointQuadruple(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopq;
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // The second pass takes columns from the reversed index,
                                        // as in the other branches.
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + globals.xleftq;
                                            bgarr[i, k] = checkpointQuadruple(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the counter, as in the first region's other
                            // branches.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (var runit in threads1)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 4)
                {
                    // aprec is copied from globals so that both corner conversions and the step
                    // conversion below use the same precision.
                    aprec = globals.aprec;
                    // tempm is the per-pixel step as a BigRat built from scl. Its dp is rescaled
                    // below, before any worker can read it.
                    BigRat tempm = BigRat.DoubleToBigRat(scl, aprec);
                    // Moves from the view center to pixel (0, 0): left by half the width, and up
                    // by half the height, which adds to y because ci runs opposite to screen rows.
                    // With scl 0.005 and an 800 by 600 window, xlefta is xcentera - 2.0 and ytopa
                    // is ycentera + 1.5.
                    // xlefta and ytopa are fields that workers read at every point. Reassigning
                    // them while workers run would shift the points that have not been computed
                    // yet.
                    xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * (Convert.ToDouble(winsizex) / 2.0), aprec), xcentera);
                    ytopa = BigRat.Add(BigRat.DoubleToBigRat(scl * (Convert.ToDouble(winsizey) / 2.0), aprec), ycentera);
                    //  alignment
                    if (xlefta.dp != ytopa.dp)
                    {
                        if (xlefta.dp > ytopa.dp)
                        {
                            ytopa.n = BigInteger.Multiply(ytopa.n, BigInteger.Pow(2, xlefta.dp - ytopa.dp));
                            ytopa.dp = xlefta.dp;
                        }
                        else
                        {
                            xlefta.n = BigInteger.Multiply(xlefta.n, BigInteger.Pow(2, ytopa.dp - xlefta.dp));
                            xlefta.dp = ytopa.dp;
                        }
                    }
                    //  end alignment
                    int tempi = xlefta.dp;
                    // Moves the step to the same dp, so that cr and ci below are plain integers on
                    // one scale. Raising dp multiplies, which is exact. Lowering it divides, and
                    // BigInteger.Divide truncates toward zero, dropping step bits finer than the
                    // corner's precision: 3 at dp 4 (3/16) becomes 12 at dp 6, but 0 at dp 2.
                    // After this step, xlefta.dp, ytopa.dp and tempm.dp are all equal.
                    int tempa5 = tempm.dp;
                    tempm.dp = tempi;
                    if (tempi > tempa5)
                    {
                        tempm.n = BigInteger.Multiply(tempm.n, BigInteger.Pow(2, tempi - tempa5));
                    }
                    else
                    {
                        tempm.n = BigInteger.Divide(tempm.n, BigInteger.Pow(2, tempa5 - tempi));
                    }
                    // Workers read xlefta, ytopa and the local tempm, so all of the rescaling
                    // above finishes before the first Start below.
                    List<Thread> testos1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            BigInteger cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // cr is j * step + xleft, all on the shared scale 2^-dp. At dp
                                    // 4, with step n 1 (1/16) and xlefta.n -32 (-2.0), column 8
                                    // gives -24, which is -1.5.
                                    cr = BigInteger.Add(BigInteger.Multiply((BigInteger)j, tempm.n), xlefta.n);
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            // The row is negated before the multiply so that ci
                                            // falls as rows go down, as in the other types. At dp
                                            // 4, with ytopa.n 16 (1.0) and step n 1, row 8 gives
                                            // 8, which is 0.5.
                                            ci = BigInteger.Add(BigInteger.Multiply((BigInteger)(-k), tempm.n), ytopa.n);
                                            // Both parts are wrapped with their corner's dp, which
                                            // the alignment above made equal, so the real and
                                            // imaginary parts share one scale.
                                            bgarr[j, k] = checkpointBigRat(new BigRat(cr, xlefta.dp), new BigRat(ci, ytopa.dp), escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    // ci is computed once per row in this second pass and reused
                                    // for every column in that row.
                                    ci = BigInteger.Add(BigInteger.Multiply((BigInteger)(-k), tempm.n), ytopa.n);
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = BigInteger.Add(BigInteger.Multiply((BigInteger)i, tempm.n), xlefta.n);
                                            // Same [column, row] layout as the other types, with
                                            // the column taken from the reversed share through
                                            // threadproc.
                                            bgarr[i, k] = checkpointBigRat(new BigRat(cr, xlefta.dp), new BigRat(ci, ytopa.dp), escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // BigRat workers report completion the same way as the fixed-size
                            // types.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (var runit in testos1)
                    {
                        runit.Start();
                    }
                }

            }
            #endregion

            #region power
            else if (equation == 1)
            {
                // z^N + c follows the same structure, using the checkpoint*2 functions with
                // power. power is a field read at every call, so a change while workers run
                // applies to the points computed after it.
                if (prec == 0)
                {

                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            // Each z^N + c worker marks its slot 0 when its body starts, as in the
                            // first region.
                            thread_done[proc2] = 0;
                            float cr, ci;
                            ushort i, j;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + xleft;

                                    for (ushort k = 0; k <= (gridyl / threads); k++)
                                    {
                                        // As in the first region's float branch, j is reused for
                                        // the row, and the store uses i * 8 as the column.
                                        j = grid[(k * threads) + proc2];
                                        if (j < winsizey)
                                        {
                                            ci = -scl * j + ytop;

                                            // bgarr is shared with the other region's workers but
                                            // written only at cells assigned to this worker.
                                            bgarr[i * 8, j] = checkpoint2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }

                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                i = (ushort)(j * 8);
                                if (i < winsizey)
                                {
                                    ci = -scl * i + ytop;


                                    for (int w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // int k holds the column here and i the row pixel, the
                                        // same role swap as in the first region's float branch.
                                        int k = grid[(w * threads) + threadproc];
                                        if (k < winsizex)
                                        {
                                            cr = scl * k + xleft;

                                            bgarr[k, i] = checkpoint2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }


                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }

                }
                else if (prec == 1)
                {

                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            double cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Example: with xleftd -2.5, scl 0.004 and column 16, cr is
                                    // -2.436.
                                    cr = scl * j + xleftd;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[(w * threads) + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + ytopd;

                                            // checkpointdouble2 receives power as the last
                                            // argument; the region comment covers when changes to
                                            // it take effect.
                                            bgarr[j, k] = checkpointdouble2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }


                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + ytopd;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // Column entries come from the reversed worker index, as
                                        // in every second pass.
                                        i = grid[(w * threads) + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + xleftd;

                                            bgarr[i, k] = checkpointdouble2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Same completion order as the other double branch.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Trip version, using globals.xleftt and globals.ytopt.
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            Trip cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Same corner handling as the first region's Trip branch: only
                                    // globals.xleftt and globals.ytopt are read.
                                    cr = scl * j + globals.xleftt;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopt;
                                            // checkpointTrip2 takes power at each call, like the
                                            // other z^N + c functions.
                                            bgarr[j, k] = checkpointTrip2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }




                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopt;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // threadproc selects this worker's share of column entries
                                        // for the row pass.
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + globals.xleftt;

                                            bgarr[i, k] = checkpointTrip2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 3)
                {
                    // Quadruple version, using globals.xleftq and globals.ytopq.
                    List<Thread> threads1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        threads1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            // Quadruple coordinates come from globals.xleftq and globals.ytopq, as
                            // in the first region.
                            Quadruple cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + globals.xleftq;
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopq;
                                            // checkpointQuadruple2 takes power at each call, like
                                            // the other functions in this region.
                                            bgarr[j, k] = checkpointQuadruple2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopq;
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + globals.xleftq;
                                            bgarr[i, k] = checkpointQuadruple2(cr, ci, escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Here threadfinish is raised before thread_done is set to 1, the
                            // reverse of the other branches, so a reader that sees the counter
                            // reach its total may briefly still find this worker's slot at 0.
                            Interlocked.Increment(ref threadfinish);
                            thread_done[proc2] = 1;
                        }));
                    }
                    foreach (var runit in threads1)
                    {
                        runit.Start();
                    }

                }
                else if (prec == 4)
                {
                    // Same corner and step setup as the BigRat branch of the first region, rebuilt
                    // here into the same fields, so a run of either equation replaces xlefta and
                    // ytopa.
                    aprec = globals.aprec;
                    BigRat tempm = BigRat.DoubleToBigRat(scl, aprec);
                    xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * (Convert.ToDouble(winsizex) / 2.0), aprec), xcentera);
                    ytopa = BigRat.Add(BigRat.DoubleToBigRat(scl * (Convert.ToDouble(winsizey) / 2.0), aprec), ycentera);
                    //  alignment
                    if (xlefta.dp != ytopa.dp)
                    {
                        if (xlefta.dp > ytopa.dp)
                        {
                            ytopa.n = BigInteger.Multiply(ytopa.n, BigInteger.Pow(2, xlefta.dp - ytopa.dp));
                            ytopa.dp = xlefta.dp;
                        }
                        else
                        {
                            xlefta.n = BigInteger.Multiply(xlefta.n, BigInteger.Pow(2, ytopa.dp - xlefta.dp));
                            xlefta.dp = ytopa.dp;
                        }
                    }
                    //  end alignment
                    int tempi = xlefta.dp;
                    int tempa5 = tempm.dp;
                    tempm.dp = tempi;
                    // After this, the step shares the corners' dp. It is rebuilt on each call, so
                    // a change to scl takes effect on the next grid pass.
                    if (tempi > tempa5)
                    {
                        tempm.n = BigInteger.Multiply(tempm.n, BigInteger.Pow(2, tempi - tempa5));
                    }
                    else
                    {
                        // When dp is lowered, a step finer than 2^-dp truncates to 0, and then
                        // every pixel in a line gets the corner's coordinate.
                        tempm.n = BigInteger.Divide(tempm.n, BigInteger.Pow(2, tempa5 - tempi));
                    }
                    List<Thread> testos1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            BigInteger cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // cr is the column times the step plus the left corner, on the
                                    // shared 2^-dp scale, computed once per column.
                                    cr = BigInteger.Add(BigInteger.Multiply((BigInteger)j, tempm.n), xlefta.n);
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = BigInteger.Add(BigInteger.Multiply((BigInteger)(-k), tempm.n), ytopa.n);
                                            // tempm.dp is passed for both parts. After the
                                            // alignment above it equals xlefta.dp and ytopa.dp.
                                            bgarr[j, k] = checkpointBigRat2(new BigRat(cr, tempm.dp), new BigRat(ci, tempm.dp), escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    // ci is the negated row times the step plus the top corner,
                                    // computed once per row of the second pass.
                                    ci = BigInteger.Add(BigInteger.Multiply((BigInteger)(-k), tempm.n), ytopa.n);
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = BigInteger.Add(BigInteger.Multiply((BigInteger)i, tempm.n), xlefta.n);
                                            bgarr[i, k] = checkpointBigRat2(new BigRat(cr, tempm.dp), new BigRat(ci, tempm.dp), escape_iter, escape_value_sq, power);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            thread_done[proc2] = 1;
                            // BigRat workers in this region report completion in the same order as
                            // the first region's.
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (var runit in testos1)
                    {
                        runit.Start();
                    }
                }
            }
            #endregion

            #region sine
            else if (equation == 2)
            {
                // sin(z) + c uses the checkpoint*3 functions, which take no power argument.
                if (prec == 0)
                {
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            // Sine workers share the same completion protocol and cell layout as
                            // the other regions.
                            thread_done[proc2] = 0;
                            float cr, ci;
                            ushort i, j;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + xleft;

                                    for (ushort k = 0; k <= (gridyl / threads); k++)
                                    {
                                        // j doubles as the row again, and the column comes from i
                                        // * 8 in the store below.
                                        j = grid[(k * threads) + proc2];
                                        if (j < winsizey)
                                        {
                                            ci = -scl * j + ytop;

                                            // checkpoint3 takes no power argument, so only the
                                            // coordinates and escape limits vary per call.
                                            bgarr[i * 8, j] = checkpoint3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }

                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                i = (ushort)(j * 8);
                                if (i < winsizey)
                                {
                                    ci = -scl * i + ytop;


                                    for (int w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // int k is the column for this row pass, with i holding
                                        // the row pixel.
                                        int k = grid[(w * threads) + threadproc];
                                        if (k < winsizex)
                                        {
                                            cr = scl * k + xleft;

                                            bgarr[k, i] = checkpoint3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }


                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }

                }
                else if (prec == 1)
                {
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            double cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Example: with xleftd -1.0, scl 0.01 and column 24, cr is
                                    // -0.76.
                                    cr = scl * j + xleftd;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[(w * threads) + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + ytopd;

                                            bgarr[j, k] = checkpointdouble3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }


                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + ytopd;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // The reversed index threadproc picks this worker's
                                        // columns, as in the other second passes.
                                        i = grid[(w * threads) + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + xleftd;

                                            bgarr[i, k] = checkpointdouble3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Same completion order as the other branches.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Trip version, using globals.xleftt and globals.ytopt.
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            Trip cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Trip coordinates for the sine formula come from
                                    // globals.xleftt, with the same step as the float branch.
                                    cr = scl * j + globals.xleftt;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopt;
                                            bgarr[j, k] = checkpointTrip3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }




                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopt;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // Column entries come from the reversed share, as in every
                                        // second pass.
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {

                                            cr = scl * i + globals.xleftt;

                                            bgarr[i, k] = checkpointTrip3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec >= 3)
                {
                    // prec 3, 4 and any larger value all take this Quadruple branch, so prec 4
                    // runs the sine formula at Quadruple precision and never builds the BigRat
                    // corners. A negative prec starts no worker here.
                    List<Thread> threads1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        threads1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            Quadruple cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + globals.xleftq;
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopq;
                                            // The corner read is globals.xleftq and globals.ytopq
                                            // even when prec is 4, so those fields must be current
                                            // for that setting too.
                                            bgarr[j, k] = checkpointQuadruple3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopq;
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + globals.xleftq;
                                            // Same [column, row] layout and reversed column share
                                            // as the other second passes.
                                            bgarr[i, k] = checkpointQuadruple3(cr, ci, escape_iter, escape_value_sq);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (var runit in threads1)
                    {
                        runit.Start();
                    }
                }
            }
            #endregion

            #region multi
            else if (equation > 2)
            {
                // The parameter array gets 4 entries for equation 5, 5 for 7, 2 for 9 and 1
                // otherwise. Equations 3, 8 and any above 9 leave their single entry at 0, and a
                // negative equation reaches no branch and starts no worker.
                int multis = 1;
                if (equation == 5) multis = 4;
                if (equation == 7) multis = 5;
                if (equation == 9) multis = 2;
                float[] variables = new float[multis];
                if (equation == 4)
                {
                    // power is copied once here, so unlike z^N + c, a change during the run
                    // does not reach the workers.
                    variables[0] = power;
                }
                if (equation == 6)
                {
                    variables[0] = power;
                }
                if (equation == 5)
                {
                    // variables now refers to the polynomial array itself rather than a copy, so
                    // the float[4] made above is dropped, the length is polynomial's own, and any
                    // change to its elements during the run is seen by the workers.
                    variables = polynomial;
                }
                if (equation == 7)
                {
                    // Like the polynomial case, this shares globals.lambdas with the workers
                    // instead of copying it.
                    variables = globals.lambdas;
                }
                if (equation == 9)
                {
                    // cx and cy are copied into the new array once, so a later change to
                    // globals.cx or globals.cy does not reach this run.
                    variables[0] = globals.cx;
                    variables[1] = globals.cy;
                }

                // equation is passed through to every checkpointmulti call, so one worker body per
                // number type serves all equations above 2.
                if (prec == 0)
                {
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            float cr, ci;
                            ushort i, j;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + xleft;

                                    for (ushort k = 0; k <= (gridyl / threads); k++)
                                    {
                                        j = grid[(k * threads) + proc2];
                                        if (j < winsizey)
                                        {
                                            ci = -scl * j + ytop;

                                            // variables is one array shared by all workers, and
                                            // nothing in this method writes to it after the
                                            // threads start.
                                            bgarr[i * 8, j] = checkpointmulti(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }

                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                i = (ushort)(j * 8);
                                if (i < winsizey)
                                {
                                    ci = -scl * i + ytop;


                                    for (int w = 0; w <= (gridxl / threads); w++)
                                    {
                                        int k = grid[(w * threads) + threadproc];
                                        if (k < winsizex)
                                        {
                                            cr = scl * k + xleft;

                                            // This second-pass write uses int k as the column and
                                            // i as the row pixel, matching the layout of the first
                                            // pass.
                                            bgarr[k, i] = checkpointmulti(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }


                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 1)
                {
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            // The coordinates are double, but checkpointmultid still receives the
                            // float variables array, so the formula parameters keep float
                            // precision at every number type.
                            double cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + xleftd;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[(w * threads) + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + ytopd;

                                            bgarr[j, k] = checkpointmultid(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }


                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + ytopd;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // Columns come from the reversed share through threadproc,
                                        // as in the other second passes.
                                        i = grid[(w * threads) + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + xleftd;

                                            bgarr[i, k] = checkpointmultid(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Same completion order as the other multi branches.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Trip version, using globals.xleftt and globals.ytopt.
                    List<Thread> testos0 = new List<Thread>(threads);

                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        testos0.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            Trip cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);

                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    // Trip coordinates use globals.xleftt and globals.ytopt,
                                    // paired with the same float parameter array.
                                    cr = scl * j + globals.xleftt;

                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopt;
                                            bgarr[j, k] = checkpointmultit(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }




                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopt;

                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        // threadproc picks this worker's column entries for the
                                        // row pass.
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {

                                            cr = scl * i + globals.xleftt;

                                            bgarr[i, k] = checkpointmultit(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    foreach (var runit in testos0)
                    {
                        runit.Start();
                    }
                }
                else if (prec > 2)
                {
                    // prec 3 and above all take this Quadruple branch, so prec 4 does not use
                    // BigRat for these equations, and the Quadruple corner fields must be current
                    // for it.
                    List<Thread> threads1 = new List<Thread>(threads);
                    for (int yo = 0; yo < threads; yo++)
                    {
                        var proc2 = yo;
                        threads1.Add(new Thread(() =>
                        {
                            thread_done[proc2] = 0;
                            Quadruple cr, ci;
                            ushort i, j, k;
                            ushort threadproc = (ushort)(threads - proc2 - 1);
                            for (i = 0; i <= winsizex / 8; i++)
                            {
                                j = (ushort)(i * 8);
                                if (j < winsizex)
                                {
                                    cr = scl * j + globals.xleftq;
                                    for (ushort w = 0; w <= (gridyl / threads); w++)
                                    {
                                        k = grid[w * threads + proc2];
                                        if (k < winsizey)
                                        {
                                            ci = -scl * k + globals.ytopq;
                                            // checkpointmultiq gets the same equation and
                                            // variables arguments as the other number types.
                                            bgarr[j, k] = checkpointmultiq(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) i = (ushort)(winsizex / 8 + 1);
                            }
                            for (j = 0; j <= winsizey / 8; j++)
                            {
                                k = (ushort)(j * 8);
                                if (k < winsizey)
                                {
                                    ci = -scl * k + globals.ytopq;
                                    for (ushort w = 0; w <= (gridxl / threads); w++)
                                    {
                                        i = grid[w * threads + threadproc];
                                        if (i < winsizex)
                                        {
                                            cr = scl * i + globals.xleftq;
                                            // As in every second pass, cells on rows that are
                                            // multiples of 8 are written at the columns from the
                                            // reversed share.
                                            bgarr[i, k] = checkpointmultiq(equation, cr, ci, escape_iter, escape_value_sq, variables);
                                        }
                                    }
                                }
                                if (cancel_all == 1) j = (ushort)(winsizey / 8 + 1);
                            }
                            // Slot first, then the shared counter.
                            thread_done[proc2] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }
                    foreach (var runit in threads1)
                    {
                        // After the last Start the method returns, and the grid pass goes on in
                        // the workers until each one finishes or sees cancel_all.
                        runit.Start();
                    }
                }
            }
            #endregion

        }
    }
}
