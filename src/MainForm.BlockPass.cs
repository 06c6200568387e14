/*
 * Turns the coarse block map smarr into the final pixel buffer bgarr in three stages that share
 * form fields and run on raw threads. Two joined passes first compare every block with its right
 * and lower neighbours, along with sampled pixels already in bgarr, and write the results into two
 * local link arrays; they then rewrite smarr from those links. A third stage, chosen by equation
 * and prec, starts one worker per thread slot. Each worker walks its share of the grid column list
 * and, block row by block row, either iterates a checkpoint routine per pixel or stamps the
 * block's colour. The order is fixed: all links must exist before smarr is rewritten, and smarr
 * must be settled before the workers read it, while cancel_all is polled inside every loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Refines the block map smarr, then starts the pixel threads. First, each pair of
        /// neighbouring 8×8 blocks gets an edge link: the shared colour if both blocks and the
        /// sampled pixels on their common edge agree, else -1. Next, a block keeps its single
        /// colour only when all four of its edge links are set and equal; any -1 link marks it -1,
        /// and the last block row and column are always -1. Finally, threads compute the pixels of
        /// -1 blocks and copy the colour into blocks above 0. The two link passes are joined, so
        /// the caller waits for them. The pixel threads are not joined; they report completion
        /// through thread_done and threadfinish.
        /// </summary>
        private async void PlotMe_part3()
        {
            // linkarrh holds one entry per pair of horizontally neighbouring blocks, so it has one
            // column fewer than smarr; linkarrv holds one per vertically neighbouring pair and has
            // one row fewer. With smax = 100 and smay = 75, linkarrh is 99×75 and linkarrv is
            // 100×74. Both are locals captured by the thread lambdas below, and only the second
            // pass reads them, so they live no longer than this call.
            int[,] linkarrh = new int[smax - 1, smay];
            int[,] linkarrv = new int[smax, smay - 1];
            // When cancel_all is already 1 the link pass is skipped, and both link arrays keep the
            // default 0 that a new int array holds.
            if (cancel_all != 1)
            {
                // The capacity argument only presizes the list; it still starts empty and gets
                // exactly threads entries from the loop below.
                List<Thread> l2 = new List<Thread>(threads);
                for (ushort i = 0; i < threads; i++)
                {
                    // C# shares a single i across all iterations of a for loop, so each lambda
                    // captures this per-iteration copy instead. Without it, a thread could read i
                    // after the loop had advanced it and work on another thread's slice.
                    ushort j = i;
                    l2.Add(new Thread(unused =>
                    {
                        // chkval starts as the shared block colour, and the first sampled pixel
                        // that differs turns it into -1. Nothing in the loop sets it back, so one
                        // mismatch is enough to break the link.
                        int chkval;
                        ushort a, b;
                        // Block columns are dealt out round robin: thread j takes a = j, j +
                        // threads, j + 2·threads and so on. With smax = 101 and threads = 4 the
                        // bound is 100 / 4 + 1 = 26, so thread 3 tries a = 3 up to 103 and stops
                        // at the first value past 99.
                        for (ushort i2 = 0; i2 < (smax - 1) / threads + 1; i2++)
                        {
                            a = (ushort)(i2 * threads + j);
                            // a goes only as far as smax - 2 because column a is linked to column
                            // a + 1, and that column must still lie inside smarr.
                            if (a < smax - 1)
                            {
                                // b reaches the bottom block row too: its links are the bottom
                                // edges that the next pass reads for row smay - 2.
                                for (b = 0; b < smay; b++)
                                {
                                    // Neighbours holding different block values never link,
                                    // whatever their pixels hold, and that includes a block
                                    // already marked -1 beside one with a colour. Two -1 blocks do
                                    // compare equal; chkval then starts at -1 and stays there, so
                                    // the link is still -1.
                                    if (smarr[a, b] == smarr[a + 1, b])
                                    {
                                        chkval = smarr[a, b];
                                        // inytimes8 is the top pixel row of block row b, and it is
                                        // the only row this horizontal comparison reads.
                                        ushort inytimes8 = (ushort)(b * 8);
                                        // x covers pixels a·8 + 1 through a·8 + 6 of that row, six
                                        // samples that leave out the first and last pixel of block
                                        // a's span. For a = 2 that is x = 17 to 22.
                                        for (int x = a * 8 + 1; x < (a + 1) * 8 - 1; x++)
                                        {
                                            if (bgarr[x, inytimes8] != chkval)
                                            {
                                                chkval = -1;
                                            }
                                        }
                                        // Each thread writes only the linkarrh columns a that it
                                        // owns, so no two threads ever write the same entry.
                                        linkarrh[a, b] = chkval;
                                    }
                                    else
                                    {
                                        linkarrh[a, b] = -1;
                                    }
                                }
                            }
                            else
                            {
                                // Setting i2 to the loop bound ends the loop, because the i2++
                                // that follows takes it one past the bound. Any later a for this
                                // thread would be larger still, so no work remains.
                                i2 = (ushort)((smax - 1) / threads + 1);
                            }
                        }

                        // The same thread moves on to vertical links once its horizontal share is
                        // done. The round-robin deal now runs over block rows b, with the bound
                        // (smay - 1) / threads + 1.
                        for (ushort i2 = 0; i2 < (smay - 1) / threads + 1; i2++)
                        {
                            b = (ushort)(i2 * threads + j);
                            // b stops at smay - 2 because row b is linked to row b + 1.
                            if (b < smay - 1)
                            {
                                // a reaches the right block column too: its links are the right
                                // edges that the next pass reads for column smax - 2.
                                for (a = 0; a < smax; a++)
                                {
                                    // This is the horizontal test turned on its side. The blocks
                                    // are (a, b) and (a, b + 1), and the samples come from pixel
                                    // column a·8, rows b·8 + 1 through b·8 + 6; with b = 3 that is
                                    // rows 25 to 30.
                                    if (smarr[a, b] == smarr[a, b + 1])
                                    {
                                        chkval = smarr[a, b];
                                        ushort aintimes8 = (ushort)(a * 8);
                                        for (int x = b * 8 + 1; x < (b + 1) * 8 - 1; x++)
                                        {
                                            if (bgarr[aintimes8, x] != chkval)
                                            {
                                                chkval = -1;
                                            }
                                        }
                                        // linkarrv[a, b] is written only by the thread that owns
                                        // row b, so writes from different threads land in
                                        // different entries.
                                        linkarrv[a, b] = chkval;
                                    }
                                    else
                                    {
                                        linkarrv[a, b] = -1;
                                    }
                                }
                            }
                            else
                            {
                                // Ends the row loop early in the same way the column loop above
                                // does.
                                i2 = (ushort)((smay - 1) / threads + 1);
                            }
                        }
                    }));

                }

                //start all threads
                foreach (Thread l in l2)
                {
                    // Each thread is built before any is started. Once running, each one does its
                    // horizontal share first and then its vertical share.
                    l.Start();
                }

                //wait for all threads to be done.
                foreach (Thread l in l2)
                {
                    // Join blocks the calling thread until each link thread has returned. The
                    // second pass reads link entries written by other threads, such as linkarrv[a
                    // + 1, b], so it cannot start until every join has completed.
                    l.Join();
                }
            }

            // cancel_all is read again here, so a cancel raised during the link pass leaves smarr
            // exactly as it was.
            if (cancel_all != 1)
            {
                List<Thread> l2 = new List<Thread>(threads);
                for (ushort i = 0; i < threads; i++)
                {
                    // j fixes this thread's slot, for the same capture reason as in the link pass.
                    ushort j = i;
                    l2.Add(new Thread(unused =>
                    {
                        ushort a, b;
                        // The bound here is smax / threads + 1. Any a past smax - 2 that it
                        // produces fails the test below and does nothing; unlike the link pass,
                        // there is no early exit.
                        for (ushort i2 = 0; i2 < smax / threads + 1; i2++)
                        {
                            a = (ushort)(i2 * threads + j);
                            // Only blocks that have both a right and a lower neighbour are decided
                            // here, because the links read are those of the 2×2 square whose
                            // top-left block is (a, b). The last block column and row are set
                            // after this loop.
                            if (a <= smax - 2)
                            {
                                for (b = 0; b <= smay - 2; b++)
                                {
                                    // The four links are: (a, b) to its right neighbour, (a, b) to
                                    // the block below it, the block below to its own right
                                    // neighbour, and the right neighbour to the block below it.
                                    // Together they are the four sides of the 2×2 square that
                                    // starts at (a, b).
                                    if (linkarrh[a, b] > -1 && linkarrv[a, b] > -1 &&
                                        linkarrh[a, b + 1] > -1 && linkarrv[a + 1, b] > -1)
                                    {
                                        // The three comparisons against linkarrh[a, b] require all
                                        // four links to be equal. If all four are set but differ,
                                        // neither this branch nor the else runs, and smarr[a, b]
                                        // keeps the value it already had. Links 5, 5, 5, 7 leave
                                        // the block unchanged, while 5, 5, 5, 5 make it 5.
                                        if ((linkarrh[a, b] == linkarrv[a, b]) && (linkarrh[a, b + 1] == linkarrh[a, b]) &&
                                            (linkarrv[a + 1, b] == linkarrh[a, b]))
                                        {
                                            // Each thread writes smarr only for its own columns a,
                                            // and every read in this pass comes from the link
                                            // arrays. The threads therefore never read one
                                            // another's smarr writes.
                                            smarr[a, b] = linkarrh[a, b];
                                        }
                                    }
                                    else
                                    {
                                        // A single -1 on any side of the square is enough to send
                                        // block (a, b) to the per-pixel path later on.
                                        smarr[a, b] = -1;
                                    }
                                }
                            }
                        }

                        // The last block row and column are split into contiguous chunks rather
                        // than dealt round robin: thread j covers temp01·j up to temp01·(j + 1) -
                        // 1. Because threads × temp01 is at least smax, the chunks reach every
                        // column. With smax = 101 and threads = 4, temp01 = 26, and thread 3
                        // covers 78 to 103, clipped to 100.
                        int temp01 = (smax - 1) / threads + 1;
                        a = (ushort)(temp01 * j);

                        for (; a < temp01 * (j + 1); a++)
                        {
                            if (a < smax)
                            {
                                // These writes touch only row smay - 1, which the interior loop
                                // never writes, so they cannot collide with another thread's
                                // interior work. Every block in that row becomes -1 and goes
                                // through the per-pixel path.
                                smarr[a, smay - 1] = -1;
                            }
                        }

                        // The right column uses the same chunking, based on smay. With smay = 76
                        // and threads = 4, temp02 = 19, and thread 3 covers rows 57 to 75.
                        int temp02 = (smay - 1) / threads + 1;
                        b = (ushort)(temp02 * j);

                        for (; b < temp02 * (j + 1); b++)
                        {
                            if (b < smay)
                            {
                                // The corner block (smax - 1, smay - 1) is set by both the row
                                // loop and the column loop, possibly from two threads, but both
                                // write -1.
                                smarr[smax - 1, b] = -1;
                            }
                        }
                    }));

                }

                //start all threads
                foreach (Thread l in l2)
                {
                    l.Start();
                }

                //wait for all threads to be done.
                foreach (Thread l in l2)
                {
                    // After this join smarr no longer changes in this method, and the pixel
                    // workers below read it without any lock.
                    l.Join();
                }
            }

            // threadfinish is reset before any worker starts, even after a cancel. Each worker
            // adds one as its last step, so the count reaches threads only once every worker of
            // the chosen branch has stopped. If no branch below matches equation and prec, no
            // worker starts and the count stays 0.
            threadfinish = 0;

            // The branch is chosen first by formula (equation 0, 1, 2, or anything above 2) and
            // then by number type (prec). Each branch builds and starts one worker per thread slot
            // and never joins them. The branches differ only in coordinate type, origin fields and
            // the checkpoint routine they call.
            if (equation == 0)
            {
                if (prec == 0)
                {
                    // l9 holds the workers only until they are started; nothing keeps the list or
                    // joins it afterwards.
                    List<Thread> l9 = new List<Thread>(threads);

                    for (int i = 0; i < threads; i++)
                    {
                        // j indexes both this worker's share of grid and its thread_done slot.
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            // Cleared before work begins and set to 1 as the thread's last step,
                            // so thread_done[j] = 0 means slice j is still running.
                            thread_done[j] = 0;
                            // All coordinate and loop variables are local to the worker. The
                            // shared state it touches is smarr and grid (read), bgarr (written),
                            // the view fields, and the cancel and completion flags.
                            float tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            // The worker visits grid entries j, j + threads, j + 2·threads and so
                            // on, up to index (gridxl / threads)·threads + j. With gridxl = 10 and
                            // threads = 4, i2 runs from 0 to 2, so worker 1 reads grid[1], grid[5]
                            // and grid[9].
                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                // grid supplies pixel column numbers, so columns are drawn in the
                                // order grid lists them rather than from left to right.
                                tempw = grid[i2 * threads + j];
                                // Entries at or beyond winsizex are skipped rather than drawn.
                                if (tempw <= winsizex - 1)
                                {
                                    // ixdiv8 is the block column that contains pixel column tempw;
                                    // pixel 19, for example, lies in block column 2.
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Each pixel column adds one scl step to xleft.
                                    tempx = tempw * scl + xleft;

                                    // Block rows run from 0 to winsizey / 8 inclusive, which
                                    // covers a last, partly filled row. With winsizey = 600 that
                                    // is rows 0 to 75, and row 75 would begin at pixel 600.
                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        // A block marked -1 has each of its pixels computed, and a
                                        // block above 0 is filled with its colour. A block equal
                                        // to 0 matches neither test, so its pixels keep whatever
                                        // bgarr already held.
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            // The offset starts at 1, so pixel row iy·8 of each
                                            // block is never written here; that is the row the
                                            // horizontal link test sampled.
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                // Rows past the bottom of the window are skipped,
                                                // which matters only in the last block row. With
                                                // winsizey = 600 and iy = 74, rows 593 to 599 are
                                                // drawn, while for iy = 75 all of rows 601 to 607
                                                // are skipped.
                                                if (iymod8mul <= winsizey - 1)
                                                {
                                                    // y falls as the row number grows: with scl = 0.01
                                                    // and ytop = 1.5, row 10 maps to 1.4.
                                                    tempy = -iymod8mul * scl + ytop;
                                                    // Each worker writes only into column tempw of
                                                    // bgarr, so workers stay out of each other's pixels
                                                    // as long as grid holds no repeated column.
                                                    bgarr[tempw, iymod8mul] = checkpoint(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            // The fill loop also starts at offset 1, so it too
                                            // leaves row iy·8 untouched.
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                // This is the same bottom-edge guard as in the
                                                // compute loop, written as < winsizey.
                                                if (iymod8mul < winsizey)
                                                {
                                                    // Only values above 0 reach this line, so the cast
                                                    // from smarr's int to uint never sees a negative
                                                    // number.
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        // Cancelling stops the worker at block-row granularity.
                                        // The current block row is finished, then both counters
                                        // are pushed to their bounds so the iy and i2 loops end
                                        // after their increments.
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }

                                    // In this branch the second check sits inside the column test,
                                    // so it runs only for columns inside the window. It ends the
                                    // column loop if cancel_all became 1 after the last inner
                                    // check.
                                    if (cancel_all == 1)
                                    {
                                        i2 = (ushort)(gridxl / threads + 1);
                                    }
                                }
                            }
                            // Completion is reported even after a cancel, because the loops end
                            // normally rather than by throwing. thread_done[j] = 1 therefore means
                            // the worker has stopped, not that all of its columns are drawn.
                            thread_done[j] = 1;
                            // Interlocked keeps simultaneous increments from different workers
                            // from being lost.
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        // The workers are started but not joined, so this method returns while
                        // bgarr is still being written.
                        l.Start();
                    }
                }
                else if (prec == 1)
                {
                    // Same layout as the float branch, with double coordinates built on xleftd and
                    // ytopd, and checkpointdouble.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            // Each worker clears its own thread_done slot as its first action,
                            // inside the new thread, not before Start.
                            thread_done[j] = 0;
                            double tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                // This test, tempw < winsizex, picks the same columns as the <=
                                // winsizex - 1 test in the float branch.
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // tempw * scl is computed in the type of scl, and only then
                                    // added to xleftd. The column coordinate is computed once per
                                    // grid entry and reused for every pixel in that column.
                                    tempx = tempw * scl + xleftd;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    // -iymod8mul is an int, so the unary minus gives a
                                                    // negative offset instead of wrapping the ushort;
                                                    // row 10 lies ten scl steps below ytopd.
                                                    tempy = -iymod8mul * scl + ytopd;
                                                    // checkpointdouble gets the same escape_iter and
                                                    // escape_value_sq as the float routine; only the
                                                    // coordinate type differs.
                                                    bgarr[tempw, iymod8mul] = checkpointdouble(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                // Here the outer cancel check runs for every grid entry, including
                                // columns the window test skipped.
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        // Running threads keep going after l9 goes out of scope when this block
                        // ends.
                        l.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Same layout, with Triple.Trip coordinates built on globals.xleftt and
                    // globals.ytopt.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            // Only tempy changes inside the block loops; tempx stays fixed for the
                            // whole column.
                            Triple.Trip tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Same column coordinate as the other branches: one scl step
                                    // per pixel column, added to globals.xleftt.
                                    tempx = tempw * scl + globals.xleftt;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopt;
                                                    // checkpointTrip gets the Trip coordinates with the
                                                    // same escape_iter and escape_value_sq as every
                                                    // other branch.
                                                    bgarr[tempw, iymod8mul] = checkpointTrip(
                                                        tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                // As in the double branch, this check runs for skipped columns
                                // too, so a cancel is noticed even when a grid entry lies outside
                                // the window.
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 3)
                {
                    // Same layout, with System.Quadruple coordinates built on globals.xleftq and
                    // globals.ytopq.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            // System.Quadruple is the coordinate type here. The grid share, block
                            // tests, bottom guard and cancel handling match the float branch step
                            // for step.
                            System.Quadruple tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // The column coordinate starts from globals.xleftq, not a
                                    // field of this form.
                                    tempx = tempw * scl + globals.xleftq;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopq;
                                                    // checkpointQuadruple is the only call that differs
                                                    // from the Trip branch above.
                                                    bgarr[tempw, iymod8mul] = checkpointQuadruple(
                                                        tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            // thread_done and threadfinish are updated in the same order in every
                            // branch: slot first, then the shared count.
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 4)
                {
                    // aprec is copied from globals into a field before any conversion, so all
                    // three BigRat values below use the same precision setting.
                    aprec = globals.aprec;
                    // scla is the pixel step as a BigRat. It is a local, so every worker lambda
                    // captures it after the rescaling below has finished.
                    BigRat scla = BigRat.DoubleToBigRat(scl, aprec);
                    // xlefta is the left edge: the centre minus half the window width in scl
                    // steps. With scl = 0.01 and winsizex = 800 the offset is -4, so a centre of
                    // -0.5 gives -4.5. Only the offset passes through double; xcentera enters as a
                    // BigRat.
                    xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * Convert.ToDouble(winsizex) / 2d, aprec), xcentera);
                    // ytopa is the top edge, the centre plus half the window height; with scl =
                    // 0.01 and winsizey = 600 it adds 3.
                    ytopa = BigRat.Add(BigRat.DoubleToBigRat(scl * Convert.ToDouble(winsizey) / 2d, aprec), ycentera);

                    // Numerators can be added directly only when they share dp, so the coordinate
                    // with the smaller dp is raised to the larger. Raising dp by k goes together
                    // with multiplying n by 2^k: with dp values 40 and 32, ytopa.n is multiplied
                    // by 2^8 and its dp becomes 40.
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
                    // scla is then put on the same dp as the coordinates. A larger target
                    // multiplies its numerator and a smaller one divides it; BigInteger.Divide
                    // truncates, so the low bits of the step are dropped. With scla.dp = 50 and
                    // tempdp = 40, scla.n is divided by 2^10; equal dp values divide by 2^0 = 1
                    // and leave it unchanged.
                    int tempdp = xlefta.dp, temp2dp = scla.dp;
                    scla.dp = tempdp;

                    if (tempdp > temp2dp)
                    {
                        scla.n = BigInteger.Multiply(scla.n, BigInteger.Pow(2, tempdp - temp2dp));
                    }
                    else
                    {
                        scla.n = BigInteger.Divide(scla.n, BigInteger.Pow(2, temp2dp - tempdp));
                    }


                    // xlefta and ytopa are fields that the workers read without a lock. Both are
                    // fully set before the first Start call below.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            BigInteger tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // tempx is a bare numerator, column times step plus the left
                                    // edge, all on the shared dp, so plain integer arithmetic
                                    // gives the sum. With dp = 4, scla.n = 1 and xlefta.n = -64
                                    // (that is -4), column 8 gives -56, which is -3.5.
                                    tempx = BigInteger.Multiply(tempw, scla.n) + xlefta.n;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    // Passing the negative int row to
                                                    // BigInteger.Multiply makes the numerator fall by
                                                    // one scla.n per pixel row below ytopa.
                                                    tempy = BigInteger.Multiply(-iymod8mul, scla.n) + ytopa.n;
                                                    // xlefta.dp, ytopa.dp and scla.dp all equal tempdp
                                                    // here, so any of them can tag the coordinates.
                                                    bgarr[tempw, iymod8mul] = checkpointBigRat(new BigRat(tempx, xlefta.dp),
                                                        new BigRat(tempy, ytopa.dp), escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }

                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            // After a cancel this worker may leave some of its columns unfinished;
                            // the completion signal is sent either way.
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
            }
            else if (equation == 1)
            {
                // Formula 1 uses the routines suffixed 2, each of which also receives power. The
                // grid share and block walk are the same as for formula 0.
                if (prec == 0)
                {
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            float tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;
                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // As in the other float branches, the float column coordinate
                                    // is built from xleft.
                                    tempx = tempw * scl + xleft;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytop;
                                                    // power, like escape_iter and escape_value_sq, is
                                                    // read from its field on every call rather than
                                                    // copied once when the worker starts.
                                                    bgarr[tempw, iymod8mul] = checkpoint2(tempx, tempy, escape_iter, escape_value_sq, power);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                // This outer check also covers grid entries that the window test
                                // skipped.
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 1)
                {
                    // Formula 1 in double, built on xleftd and ytopd.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            double tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Column coordinate in double from xleftd; only the routine
                                    // and its power argument set this branch apart from the
                                    // formula 0 double branch.
                                    tempx = tempw * scl + xleftd;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytopd;
                                                    // checkpointdouble2 takes power after the escape
                                                    // limits, like checkpoint2 in the float branch.
                                                    bgarr[tempw, iymod8mul] = checkpointdouble2(tempx, tempy, escape_iter, escape_value_sq, power);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Formula 1 in Triple.Trip, built on globals.xleftt and globals.ytopt.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            Triple.Trip tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    tempx = tempw * scl + globals.xleftt;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopt;
                                                    // checkpointTrip2 gets the Trip coordinates plus
                                                    // power.
                                                    bgarr[tempw, iymod8mul] = checkpointTrip2(tempx, tempy, escape_iter, escape_value_sq, power);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 3)
                {
                    // Formula 1 in System.Quadruple, built on globals.xleftq and globals.ytopq.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            System.Quadruple tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    tempx = tempw * scl + globals.xleftq;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopq;
                                                    // checkpointQuadruple2 gets the Quadruple
                                                    // coordinates plus power.
                                                    bgarr[tempw, iymod8mul] = checkpointQuadruple2(tempx, tempy, escape_iter, escape_value_sq, power);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 4)
                {
                    // The same edge and step setup as the formula 0 BigRat branch, repeated here
                    // because only one formula branch runs per call.
                    aprec = globals.aprec;
                    BigRat scla = BigRat.DoubleToBigRat(scl, aprec);
                    xlefta = BigRat.Add(BigRat.DoubleToBigRat(-scl * Convert.ToDouble(winsizex) / 2d, aprec), xcentera);
                    ytopa = BigRat.Add(BigRat.DoubleToBigRat(scl * Convert.ToDouble(winsizey) / 2d, aprec), ycentera);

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
                    // After this block tempdp is the common dp of xlefta, ytopa and scla, and the
                    // workers below tag both coordinates with scla.dp on that basis.
                    int tempdp = xlefta.dp, temp2dp = scla.dp;
                    scla.dp = tempdp;

                    if (tempdp > temp2dp)
                    {
                        scla.n = BigInteger.Multiply(scla.n, BigInteger.Pow(2, tempdp - temp2dp));
                    }
                    else
                    {
                        scla.n = BigInteger.Divide(scla.n, BigInteger.Pow(2, temp2dp - tempdp));
                    }

                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            BigInteger tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // This is the integer form of tempw · scl plus the left edge:
                                    // one BigInteger multiply and one add per column.
                                    tempx = BigInteger.Multiply(tempw, scla.n) + xlefta.n;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    // The row numerator is built the same way as in the
                                                    // formula 0 BigRat branch, one scla.n step down per
                                                    // pixel row.
                                                    tempy = BigInteger.Multiply(-iymod8mul, scla.n) + ytopa.n;
                                                    // scla.dp equals xlefta.dp and ytopa.dp here, so it
                                                    // tags both coordinates.
                                                    bgarr[tempw, iymod8mul] = checkpointBigRat2(new BigRat(tempx, scla.dp), new BigRat(tempy, scla.dp), escape_iter, escape_value_sq, power);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }

                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            // As in every branch, the worker signals completion even if cancel_all
                            // cut its loops short.
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
            }
            else if (equation == 2)
            {
                // Formula 2 uses the routines suffixed 3, which take only the point and the escape
                // limits, with no power.
                if (prec == 0)
                {
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            float tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Float column coordinate from xleft, as in the other float
                                    // branches.
                                    tempx = tempw * scl + xleft;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytop;
                                                    // checkpoint3 receives the float point with
                                                    // escape_iter and escape_value_sq only.
                                                    bgarr[tempw, iymod8mul] = checkpoint3(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 1)
                {
                    // Formula 2 in double, built on xleftd and ytopd.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            double tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Double column coordinate from xleftd.
                                    tempx = tempw * scl + xleftd;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytopd;
                                                    // checkpointdouble3 takes no power, unlike
                                                    // checkpointdouble2 in the formula 1 branch.
                                                    bgarr[tempw, iymod8mul] = checkpointdouble3(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Formula 2 in Triple.Trip, built on globals.xleftt and globals.ytopt.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            Triple.Trip tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Trip column coordinate from globals.xleftt.
                                    tempx = tempw * scl + globals.xleftt;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopt;
                                                    // checkpointTrip3 gets the Trip coordinates and the
                                                    // escape limits only.
                                                    bgarr[tempw, iymod8mul] = checkpointTrip3(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec >= 3)
                {
                    // prec 3 and any higher value land here, so a prec of 4 draws formula 2 with
                    // System.Quadruple; this formula has no BigRat branch.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            System.Quadruple tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Quadruple column coordinate from globals.xleftq.
                                    tempx = tempw * scl + globals.xleftq;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopq;
                                                    // checkpointQuadruple3 gets the Quadruple
                                                    // coordinates and the escape limits only.
                                                    bgarr[tempw, iymod8mul] = checkpointQuadruple3(tempx, tempy, escape_iter, escape_value_sq);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
            }
            // This is a separate if rather than else if, but the equation values it covers do not
            // overlap the earlier ones, so only one formula block runs. All formulas above 2 share
            // one routine per number type that takes equation and the float array FArr.
            if (equation > 2)
            {
                // chars is the parameter count: 1 by default, 4 for formula 5, 5 for formula 7 and
                // 2 for formula 9. Formulas not named below, such as 3 or 8, get a single entry
                // left at 0.
                int chars = 1;

                if (equation == 5)
                {
                    chars = 4;
                }

                if (equation == 7)
                {
                    chars = 5;
                }

                if (equation == 9)
                {
                    chars = 2;
                }

                // FArr is a local captured by every worker, so all of them read the same array
                // instance.
                float[] FArr = new float[chars];

                if (equation == 4)
                {
                    // Formulas 4 and 6 pass power as their one parameter. It is copied into the
                    // array here, so the workers see the value power had at this point.
                    FArr[0] = power;
                }

                if (equation == 6)
                {
                    FArr[0] = power;
                }

                if (equation == 5)
                {
                    // For formula 5 the fresh array is replaced by the polynomial array itself,
                    // not a copy. Its length and values are therefore polynomial's, and workers
                    // see any change made to it while they run.
                    FArr = polynomial;
                }

                if (equation == 7)
                {
                    // Formula 7 likewise hands over globals.lambdas by reference, replacing the
                    // five-entry array just created.
                    FArr = globals.lambdas;
                }

                if (equation == 9)
                {
                    // Formula 9 copies globals.cx and globals.cy into a two-entry array, so later
                    // changes to those fields do not reach the workers.
                    FArr[0] = globals.cx;
                    FArr[1] = globals.cy;
                }

                // Same worker layout as the formula branches above, calling checkpointmulti with
                // equation and FArr passed along.
                if (prec == 0)
                {
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            float tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    tempx = tempw * scl + xleft;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytop;
                                                    // checkpointmulti receives equation, the float
                                                    // point, the escape limits and the shared FArr.
                                                    bgarr[tempw, iymod8mul] = checkpointmulti(equation, tempx, tempy, escape_iter, escape_value_sq, FArr);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                    // As in the formula 0 float branch, this check sits inside the
                                    // column test and so runs only for columns inside the window.
                                    if (cancel_all == 1)
                                    {
                                        i2 = (ushort)(gridxl / threads + 1);
                                    }
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 1)
                {
                    // Double branch for formulas above 2, built on xleftd and ytopd.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            double tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Double column coordinate from xleftd.
                                    tempx = tempw * scl + xleftd;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + ytopd;
                                                    // checkpointmultid is the double counterpart of
                                                    // checkpointmulti and gets the same equation and
                                                    // FArr.
                                                    bgarr[tempw, iymod8mul] = checkpointmultid(equation, tempx, tempy, escape_iter, escape_value_sq, FArr);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec == 2)
                {
                    // Triple.Trip branch for formulas above 2, built on globals.xleftt and
                    // globals.ytopt.
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            Triple.Trip tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Trip column coordinate from globals.xleftt.
                                    tempx = tempw * scl + globals.xleftt;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopt;
                                                    // checkpointmultit gets the Trip coordinates along
                                                    // with equation and FArr.
                                                    bgarr[tempw, iymod8mul] = checkpointmultit(equation, tempx, tempy, escape_iter, escape_value_sq, FArr);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        l.Start();
                    }
                }
                else if (prec > 2)
                {
                    List<Thread> l9 = new List<Thread>(threads);
                    for (int i = 0; i < threads; i++)
                    {
                        int j = i;
                        l9.Add(new Thread(unused =>
                        {
                            thread_done[j] = 0;
                            System.Quadruple tempx, tempy;
                            ushort tempw;
                            ushort ixdiv8;
                            ushort iymod8mul = 0;

                            for (ushort i2 = 0; i2 <= gridxl / threads; i2++)
                            {
                                tempw = grid[i2 * threads + j];
                                if (tempw < winsizex)
                                {
                                    ixdiv8 = (ushort)(tempw / 8);
                                    // Quadruple column coordinate from globals.xleftq.
                                    tempx = tempw * scl + globals.xleftq;

                                    for (ushort iy = 0; iy < winsizey / 8 + 1; iy++)
                                    {
                                        if (smarr[ixdiv8, iy] == -1)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);
                                                if (iymod8mul < winsizey)
                                                {
                                                    tempy = -iymod8mul * scl + globals.ytopq;
                                                    // checkpointmultiq gets the Quadruple coordinates
                                                    // along with equation and FArr.
                                                    bgarr[tempw, iymod8mul] = checkpointmultiq(equation, tempx, tempy, escape_iter, escape_value_sq, FArr);
                                                }
                                            }
                                        }
                                        else if (smarr[ixdiv8, iy] > 0)
                                        {
                                            for (ushort iysub1mod8 = 1; iysub1mod8 < 8; iysub1mod8++)
                                            {
                                                iymod8mul = (ushort)(iy * 8 + iysub1mod8);

                                                if (iymod8mul < winsizey)
                                                {
                                                    bgarr[tempw, iymod8mul] = (uint)smarr[ixdiv8, iy];
                                                }
                                            }
                                        }
                                        if (cancel_all == 1)
                                        {
                                            iy = (ushort)(winsizey / 8 + 1);
                                            i2 = (ushort)(gridxl / threads + 1);
                                        }
                                    }
                                }
                                if (cancel_all == 1)
                                {
                                    i2 = (ushort)(gridxl / threads + 1);
                                }
                            }
                            // The completion signal here is the same as in every other branch:
                            // thread_done slot first, then threadfinish.
                            thread_done[j] = 1;
                            Interlocked.Increment(ref threadfinish);
                        }));
                    }

                    //start all threads
                    foreach (Thread l in l9)
                    {
                        // Once the last Start returns, the method ends; from then on only
                        // thread_done and threadfinish show how far the workers have got.
                        l.Start();
                    }
                }
            }
        }


    }
}
