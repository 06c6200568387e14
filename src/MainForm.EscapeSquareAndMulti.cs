/*
 * Computes a smoothed escape-time value for one point under several iteration formulas and number
 * types. Whole iterations are scaled by 2500, and a fractional adjustment derived from the final
 * orbit magnitude is added to or subtracted from that. The BigRat, Triple.Trip and Quadruple
 * routines, and the squaring cases of checkpointmulti and checkpointmultid, first take two steps
 * per pass to find the pass where the orbit escapes. They then replay one step at a time from the
 * state saved before that pass to get the exact count. checkpointmulti (float) and
 * checkpointmultid (double) pick a formula by equation number and read their parameters from
 * variables. The methods are static and keep no state of their own; the only outside value they
 * read is rln2.
 */
using System;
using System.Drawing.Drawing2D;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using System.Collections.Concurrent;

namespace Fractal
{
public unsafe partial class MainForm : System.Windows.Forms.Form
{
    #region Calculation routines
    /// <summary>
    /// Iterates z = z² + c for c = (x, y) in fixed point. Each value is a BigInteger numerator, and
    /// the conversion (double)a * invsq shows the scale is sq = 2^x.dp, which is also used for y.n.
    /// If escape_iter is below 2, giveup is 0, no pass runs and the result is 0.
    /// </summary>
    private static uint checkpointBigRat(BigRat x, BigRat y, uint escape_iter, uint escape_value_sq)
    {
        uint j = 0;
        int temp = 0;
        double resi = 0;
        double resj = 0;
        var sq = BigInteger.Pow(2, x.dp);
        // Only the escape test converts to double through invsq; the orbit itself stays in
        // BigInteger arithmetic from pass to pass.
        var invsq = 1 / (double)sq;
        var a = x.n;
        var b = y.n;
        uint iter = 0;
        // Each pass of the first loop takes two steps, so escape_iter / 2 passes cover the whole
        // iteration budget.
        var giveup = escape_iter / 2;
        var a2 = (BigInteger)0;
        var b2 = (BigInteger)0;
        BigInteger cxy;

        for (; j < giveup; ++j)
        {
            // a2 and b2 keep the state from before the current pass, so the replay below can
            // restart just before the escaping pass.
            a2 = a;
            b2 = b;
            // cxy is the real part after the first step; b is overwritten with that step's
            // imaginary part before the second step reads it.
            cxy = BigInteger.Add(BigInteger.Subtract(BigRat.SquareD(a, sq), BigRat.SquareD(b, sq)), x.n);
            b = BigInteger.Add(BigRat.xy2D(a, b, sq), y.n);
            a = BigInteger.Add(BigInteger.Subtract(BigRat.SquareD(cxy, sq), BigRat.SquareD(b, sq)), x.n);
            b = BigInteger.Add(BigRat.xy2D(cxy, b, sq), y.n);
            var resx = (double)a * invsq;
            var resy = (double)b * invsq;
            // Only the state after the second step is tested, so an orbit that left on the first
            // step of a pass is only found here; the replay pins down the exact step. Setting j to
            // giveup ends the loop.
            if ((resx * resx + resy * resy) > escape_value_sq)
            {
                iter = j + 1;
                j = giveup;
            }
        }
        if (iter != 0)
        {
            // Restart rule: pass j escaped, so iter = j + 1 and the counter restarts at 2·iter −
            // 1. For example, escape in pass 3 gives iter 4 and a replay from j = 7. Because iter
            // ≤ giveup, 2·iter − 1 < escape_iter, so the loop runs at least once and resi and resj
            // are set before the logarithm below.
            j = iter * 2 - 1;
            a = a2;
            b = b2;
            for (; j < escape_iter; ++j)
            {
                var asa = BigInteger.Subtract(BigRat.SquareD(a, sq), BigRat.SquareD(b, sq));
                b = BigInteger.Add(BigRat.xy2D(a, b, sq), y.n);
                a = BigInteger.Add(asa, x.n);

                resi = (double)a * invsq;
                resj = (double)b * invsq;
                if ((resi * resi + resj * resj) > escape_value_sq)
                {
                    // iter is overwritten with the exact step index; if the replay never crosses
                    // the bound, iter keeps the j + 1 value from the first loop.
                    iter = j;
                    j = escape_iter;
                }
            }
            // Log(r²)·0.5 is ln|z|; the log of that, scaled by rln2 and by 2500, gets smaller and
            // then negative as the final magnitude grows.
            temp = (int)((1 - Math.Log(Math.Log(resi * resi + resj * resj) * 0.5) * rln2) * 2500);
        }
        // Every method ends with this combination. A positive temp is added to iter·2500. Example:
        // iter 5 and temp 1322 give 13822. A non-positive temp is subtracted instead: iter 5 and
        // temp −4470 give 12500 − 4470 = 8030.
        if (temp > 0)
        {
            iter = iter * 2500 + (uint)temp;
        }
        else
        {
            iter *= 2500;
            // The comparison of uint with int is done as long, so a negative temp is compared by
            // value. With iter 1 and temp −4470, 2500 does not exceed 4470, and the result is held
            // at 1 so an escaped point never returns 0.
            if (iter > -temp)
            {
                iter -= (uint)(-temp);
            }
            else if (iter != 0)
            {
                iter = 1;
            }
        }
        return iter;
    }

    /// <summary>
    /// Same two-phase search and tail as checkpointBigRat, done in Triple.Trip arithmetic with c =
    /// (xd, yd). The escape bound is converted to float and then to Trip for each comparison.
    /// </summary>
    private static uint checkpointTrip(Triple.Trip xd, Triple.Trip yd, uint escape_iter, uint escape_value_sq)
    {
        uint i = 0;
        int temp = 0;
        Triple.Trip res = (Triple.Trip)0L;
        var a = xd;
        var b = yd;
        uint iter = 0;

        var giveup = escape_iter / 2;
        Triple.Trip a2 = (Triple.Trip)0L;
        Triple.Trip b2 = (Triple.Trip)0L;

        for (; i < giveup; ++i)
        {
            a2 = a;
            b2 = b;
            // temptrip plays the role cxy has in checkpointBigRat: it holds the first step's real
            // part, while b already holds that step's imaginary part.
            Triple.Trip temptrip = a * a - b * b + xd;
            b = a * b * (Triple.Trip)2L + yd;
            a = temptrip * temptrip - b * b + xd;
            b = temptrip * b * (Triple.Trip)2L + yd;
            if ((a * a + b * b) > (Triple.Trip)((float)escape_value_sq))
            {
                iter = i + 1;
                i = giveup;
            }
        }
        if (iter != 0)
        {
            // Restart at 2·iter − 1 from the saved state; an escape in pass 3 replays from i = 7.
            i = iter * 2 - 1;
            a = a2;
            b = b2;
            for (; i < escape_iter; ++i)
            {
                Triple.Trip temptrip = a * a - b * b;
                b = a * b * (Triple.Trip)2L + yd;
                a = temptrip + xd;
                if ((a * a + b * b) > (Triple.Trip)((float)escape_value_sq))
                {
                    iter = i;
                    i = escape_iter;
                }
            }
            // The final squared magnitude is converted to double so the nested logarithm can be
            // taken.
            res = a * a + b * b;
            temp = (int)((1 - Math.Log(Math.Log((double)res) * 0.5) * rln2) * 2500);
        }
        if (temp > 0)
        {
            iter = iter * 2500 + (uint)temp;
        }
        else
        {
            iter *= 2500;
            if (iter > -temp)
            {
                iter -= (uint)(-temp);
            }
            else if (iter != 0)
            {
                iter = 1;
            }
        }
        return iter;
    }

    /// <summary>
    /// Same two-phase search and tail in Quadruple arithmetic. The first loop uses the static ref
    /// Mul/Sub/Add forms with temp1, temp2 and res as scratch; the replay uses operators.
    /// </summary>
    private static uint checkpointQuadruple(System.Quadruple xd, System.Quadruple yd, uint escape_iter, uint escape_value_sq)
    {
        uint i = 0;
        int temp = 0;
        System.Quadruple res = 0.0;
        var a = xd;
        var b = yd;
        uint iter = 0;

        var giveup = escape_iter / 2;
        System.Quadruple a2 = 0.0;
        System.Quadruple b2 = 0.0;
        System.Quadruple temp1, temp2;

        for (; i < giveup; ++i)
        {
            a2 = a;
            b2 = b;
            // These steps leave temp1 = a² − b² + xd (first step's real part) and b = 2ab + yd
            // (its imaginary part).
            System.Quadruple.Mul(ref a, ref a, out temp1);
            System.Quadruple.Mul(ref b, ref b, out temp2);
            System.Quadruple.Sub(ref temp1, ref temp2, out temp1);
            System.Quadruple.Add(ref temp1, ref xd, out temp1);
            System.Quadruple.Mul(ref a, ref b, out temp2);
            temp2 *= 2.0;
            System.Quadruple.Add(ref temp2, ref yd, out b);
            // Second step: res is borrowed to hold b², so a = temp1² − b² + xd and then b =
            // 2·temp1·b + yd.
            System.Quadruple.Mul(ref temp1, ref temp1, out temp2);
            System.Quadruple.Mul(ref b, ref b, out res);
            System.Quadruple.Sub(ref temp2, ref res, out temp2);
            System.Quadruple.Add(ref temp2, ref xd, out a);
            System.Quadruple.Mul(ref temp1, ref b, out temp2);
            temp2 *= 2.0;
            System.Quadruple.Add(ref temp2, ref yd, out b);

            // temp1 is reused for a² + b², which the escape test compares against the bound.
            System.Quadruple.Mul(ref a, ref a, out temp1);
            System.Quadruple.Mul(ref b, ref b, out temp2);
            System.Quadruple.Add(ref temp1, ref temp2, out temp1);
            if (temp1 > (System.Quadruple)((float)escape_value_sq))
            {
                iter = i + 1;
                i = giveup;
            }
        }
        if (iter != 0)
        {
            // Restart at 2·iter − 1, as in the other two-phase routines.
            i = iter * 2 - 1;
            a = a2;
            b = b2;
            for (; i < escape_iter; ++i)
            {
                System.Quadruple temp3 = a * a - b * b;
                b = a * b * (System.Quadruple)2 + yd;
                a = temp3 + xd;
                if ((a * a + b * b) > (System.Quadruple)((float)escape_value_sq))
                {
                    iter = i;
                    i = escape_iter;
                }
            }
            // res is recomputed here from the final orbit point, replacing its scratch use in the
            // first loop.
            res = a * a + b * b;
            temp = (int)((1 - Math.Log(Math.Log((double)res) * 0.5) * rln2) * 2500);
        }
        if (temp > 0)
        {
            iter = iter * 2500 + (uint)temp;
        }
        else
        {
            iter *= 2500;
            if (iter > -temp)
            {
                iter -= (uint)(-temp);
            }
            else if (iter != 0)
            {
                iter = 1;
            }
        }
        return iter;
    }

    /// <summary>
    /// Float iteration selected by equation. variables holds powers, coefficients, a starting point
    /// or a Julia constant, depending on the case. An equation value outside 3–9 leaves iter and
    /// temp at 0 and returns 0. Inside each case, setting i to escape_iter ends the loop.
    /// </summary>
    private static uint checkpointmulti(int equation, float x, float y, uint escape_iter, uint escape_value_sq, float[] variables)
    {
        uint iter = 0;
        int temp = 0;
        // Equation 3: b = −2ab + y squares the conjugate, so this iterates conj(z)² + c with the
        // two-steps-per-pass search. Here the pass counter starts at 2.
        if (equation == 3)
        {
            uint i = 2;
            var a = x;
            var b = y;
            var giveup = escape_iter / 2;
            var a2 = 0f;
            var b2 = 0f;

            for (; i < giveup; ++i)
            {
                a2 = a;
                b2 = b;
                var temp1 = a * a - b * b + x;
                b = -2 * a * b + y;
                a = temp1 * temp1 - b * b + x;
                b = -2 * temp1 * b + y;
                if (a * a + b * b > (float)escape_value_sq)
                {
                    iter = i + 1;
                    i = giveup;
                }
            }
            if (iter != 0)
            {
                // Restart at 2·iter − 2: an escape in pass 3 gives iter 4 and a replay from i = 6.
                i = iter * 2 - 2;
                a = a2;
                b = b2;
                for (; i < escape_iter; ++i)
                {
                    var temp1 = a * a - b * b;
                    b = -2 * a * b + y;
                    a = temp1 + x;
                    if (a * a + b * b > (float)escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                    }
                }
                // Equations 3 and 9 smooth with rln2; the other powered cases use 1/ln of their
                // power.
                temp = (int)((1 - Math.Log(Math.Log((double)(a * a + b * b)) * 0.5) * rln2) * 2500);
            }
        }
        else if (equation == 4)
        {
            // Equation 4: conj(z)^power + c in polar form. atan2(−xy, xx) is the conjugate's
            // angle, and t2^(power/2) is |z|^power. When power ≤ 0, one_by_log_power stays 0, temp
            // is never set and the result is a whole multiple of 2500.
            var power = variables[0];
            var one_by_log_power = 0.0;
            if (power > 0)
            {
                one_by_log_power = 1 / Math.Log(power);
            }
            uint i = 2;
            var xx = x;
            var xy = y;
            var halfpower = power / 2;
            var t2 = xx * xx + xy * xy;

            // The starting point is tested before any step; if it is already outside, iter is 1.
            if (t2 > (float)escape_value_sq)
            {
                iter = 1;
                if (power > 0)
                {
                    temp = (int)((1 - Math.Log(Math.Log((double)t2) * 0.5) * one_by_log_power) * 2500);
                }
            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    var aaa = (float)Math.Atan2(-xy, xx);
                    var ab2 = (float)Math.Pow(t2, halfpower);
                    xx = (ab2 * (float)Math.Cos(aaa * power)) + x;
                    xy = (ab2 * (float)Math.Sin(aaa * power)) + y;
                    t2 = xx * xx + xy * xy;
                    if (t2 > (float)escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                        if (power > 0)
                        {
                            // Example with power 2: one_by_log_power ≈ 1.4427, and t2 = 16 gives
                            // ln16·0.5 ≈ 1.386, whose log is ≈ 0.327. Then 0.327 × 1.4427 ≈ 0.471,
                            // so temp ≈ (1 − 0.471)·2500 ≈ 1322.
                            temp = (int)((1 - Math.Log(Math.Log((double)t2) * 0.5) * one_by_log_power) * 2500);
                        }
                    }
                }
            }
        }
        else if (equation == 5)
        {
            // f(z)+g(z)+c: a1(z^n)+a2(z^m)+c
            var power1 = variables[1];
            // Equation 5 reads cofactor1, power1, cofactor2 and power2 from variables[0..3]. The
            // smoothing log uses whichever power is larger.
            var power2 = variables[3];
            var cofactor1 = variables[0];
            var cofactor2 = variables[2];
            float one_by_log_power;
            if (power2 > power1)
            {
                one_by_log_power = (float)(1 / Math.Log(power2));
            }
            else
            {
                one_by_log_power = (float)(1 / Math.Log(power1));
            }

            uint i = 2;
            // The orbit starts at z = 0 rather than at the point, so with positive powers the
            // first step gives z = c.
            double xx = 0;
            double xy = 0;
            // Half powers are used because t2 is |z|², so t2^(p/2) = |z|^p.
            var half_power1 = power1 / 2;
            var half_power2 = power2 / 2;
            double t2 = xx * xx + xy * xy;
            double angle, pow1, pow2;
            if (t2 > escape_value_sq)
            {
                iter = 1;

                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 1000);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    // Each term is built from the same angle and magnitude. The imaginary part is
                    // not negated here, so there is no conjugation, unlike equation 4.
                    angle = Math.Atan2(xy, xx);
                    pow1 = Math.Pow(t2, half_power1);
                    pow2 = Math.Pow(t2, half_power2);
                    xx = cofactor1 * (pow1 * Math.Cos(angle * power1)) + cofactor2 * (pow2 * Math.Cos(angle * power2)) + x;
                    xy = cofactor1 * (pow1 * Math.Sin(angle * power1)) + cofactor2 * (pow2 * Math.Sin(angle * power2)) + y;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;

                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

                    }
                }
            }
        }
        else if (equation == 6)
        {
            // Equation 6: z starts at 1. Each step forms z^p − p·z and multiplies it by c = (x,
            // y).
            var power1 = variables[0];
            float nx, ny;
            var one_by_log_power = (float)(1 / Math.Log(power1));
            uint i = 2;
            float xx = 1;
            float xy = 0;
            var half_power1 = power1 / 2;
            float t2 = xx * xx + xy * xy;
            double angle;
            float pow1;
            if (t2 > (float)escape_value_sq)
            {
                iter = 1;
                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 1000);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    angle = Math.Atan2(xy, xx);
                    pow1 = (float)Math.Pow(t2, half_power1);
                    nx = pow1 * (float)Math.Cos(angle * power1) - power1 * xx;
                    ny = pow1 * (float)Math.Sin(angle * power1) - power1 * xy;
                    // Complex product (nx + i·ny)(x + i·y): the real part is nx·x − ny·y, the
                    // imaginary part nx·y + ny·x.
                    xx = nx * x - ny * y;
                    xy = nx * y + ny * x;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

                    }
                }
            }
        }
        else if (equation == 7)
        {
            // Equation 7 iterates c·(z^p1 + k·z^p2), with p1 from variables[0], p2 from
            // variables[2] and k from variables[1]. The starting z comes from variables[3] and
            // variables[4], and the larger power sets the smoothing log.
            var power1 = variables[0];
            var power2 = variables[2];
            var cofactor = variables[1];
            float one_by_log_power;
            if (power2 > power1)
            {
                one_by_log_power = (float)(1 / Math.Log(power2));
            }
            else
            {
                one_by_log_power = (float)(1 / Math.Log(power1));
            }
            float nx, ny;
            uint i = 2;
            var xx = variables[3];
            var xy = variables[4];
            var half_power1 = power1 / 2;
            var half_power2 = power2 / 2;
            float t2 = xx * xx + xy * xy;

            if (t2 > (float)escape_value_sq)
            {
                iter = 1;
                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    var aaa = Math.Atan2(xy, xx);
                    var ab2 = (float)Math.Pow(t2, half_power1);
                    var ab3 = (float)Math.Pow(t2, half_power2);
                    // Both powers share the angle aaa. The cofactor scales only the second term
                    // before the sum is multiplied by c.
                    nx = ab2 * (float)Math.Cos(aaa * power1) + cofactor * ab3 * (float)Math.Cos(aaa * power2);
                    ny = ab2 * (float)Math.Sin(aaa * power1) + cofactor * ab3 * (float)Math.Sin(aaa * power2);
                    xx = nx * x - ny * y;
                    xy = nx * y + ny * x;
                    t2 = xx * xx + xy * xy;
                    if (t2 > (float)escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

                    }
                }
            }

        }
        else if (equation == 8)
        {//Exponential z=exp(z)+c
            // Equation 8: exp(z) is e^xx·(cos xy + i sin xy). temp is never set, so the result is
            // iter·2500. An escape at i = 0 leaves iter 0, the same value returned for a point
            // that never escapes.
            uint i = 0;
            var xx = x;
            var xy = y;
            for (; i < escape_iter; ++i)
            {
                var t = (float)Math.Exp(xx);
                xx = t * (float)Math.Cos(xy) + x;
                xy = t * (float)Math.Sin(xy) + y;
                if (xx * xx + xy * xy > (float)escape_value_sq)
                {
                    iter = i;
                    i = escape_iter;
                }
            }
        }
        else if (equation == 9)
        {
            // Equation 9: z² + c, with z starting at the point and the constant c taken from
            // variables[0] and variables[1]. It uses the two-phase search, with the pass counter
            // starting at 1.
            uint i = 1;
            var xx = x;
            var xy = y;
            var cx = variables[0];
            var cy = variables[1];
            var giveup = escape_iter / 2;
            var a2 = 0f;
            var b2 = 0f;
            for (; i < giveup; ++i)
            {

                a2 = xx;
                b2 = xy;
                var temp1 = xx * xx - xy * xy + cx;
                xy = 2 * xx * xy + cy;
                xx = temp1 * temp1 - xy * xy + cx;
                xy = 2 * temp1 * xy + cy;
                if (xx * xx + xy * xy > (float)escape_value_sq)
                {
                    iter = i + 1;
                    i = giveup;
                }
            }
            if (iter != 0)
            {
                // Restart at 2·iter − 2 from the state saved before the escaping pass.
                i = iter * 2 - 2;
                xx = a2;
                xy = b2;
                for(; i < escape_iter; ++i)
                {
                    var temp1 = xx * xx - xy * xy;
                    xy = 2 * xx * xy + cy;
                    xx = temp1 + cx;
                    if (xx*xx+xy*xy > (float)escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;

                        // temp is set only when the replay finds the escape; if it does not, temp
                        // stays 0 and the result is iter·2500.
                        temp = (int)((1 - Math.Log(Math.Log((double)(xx * xx + xy * xy)) * 0.5) * rln2) * 2500);
                    }
                }
            }
        }
        if (temp > 0)
        {
            iter = iter * 2500 + (uint)temp;
        }
        else
        {
            iter *= 2500;
            if (iter > -temp)
            {
                iter -= (uint)(-temp);
            }
            else if (iter != 0)
            {
                iter = 1;
            }
        }

        return iter;
    }

    /// <summary>
    /// Double-precision counterpart of checkpointmulti with the same equation cases and tail; the
    /// float entries of variables are widened where they mix with doubles. In equation 3 the pass
    /// counter starts at 1, and in equation 5 the initial-escape branch scales by 2500.
    /// </summary>
    private static uint checkpointmultid(int equation, double x, double y, uint escape_iter, uint escape_value_sq, float[] variables)
    {
        uint iter = 0;
        int temp = 0;
        if (equation == 3)
        {
            uint i = 1;
            var a = x;
            var b = y;
            var giveup = escape_iter / 2;
            var a2 = 0d;
            var b2 = 0d;

            for (; i < giveup; ++i)
            {
                a2 = a;
                b2 = b;
                var temp1 = a * a - b * b + x;
                b = -2 * a * b + y;
                a = temp1 * temp1 - b * b + x;
                b = -2 * temp1 * b + y;
                if (a * a + b * b > escape_value_sq)
                {
                    iter = i + 1;
                    i = giveup;
                }
            }
            if (iter != 0)
            {
                // Restart at 2·iter − 2; with the counter starting at 1, an escape in pass 2 gives
                // iter 3 and a replay from i = 4.
                i = iter * 2 - 2;
                a = a2;
                b = b2;
                for (; i < escape_iter; ++i)
                {
                    var temp1 = a * a - b * b;
                    b = -2 * a * b + y;
                    a = temp1 + x;
                    if (a * a + b * b > escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                    }
                }
                temp = (int)((1 - Math.Log(Math.Log(a * a + b * b) * 0.5) * rln2) * 2500);
            }
        }
        else if (equation == 4)
        {
            var power = variables[0];
            var one_by_log_power = 0.0;
            if (power > 0)
            {
                one_by_log_power = 1 / Math.Log(power);
            }
            uint i = 2;
            var xx = x;
            var xy = y;
            var halfpower = power / 2;
            var t2 = xx * xx + xy * xy;
            if (t2 > escape_value_sq)
            {
                iter = 1;
                if (power > 0)
                {
                    temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);
                }
            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    // As in equation 4 of checkpointmulti, the negated imaginary part makes this
                    // conj(z)^power + c.
                    var aaa = Math.Atan2(-xy, xx);
                    var ab2 = Math.Pow(t2, halfpower);
                    xx = (ab2 * Math.Cos(aaa * power)) + x;
                    xy = (ab2 * Math.Sin(aaa * power)) + y;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;
                        if (power > 0)
                        {
                            temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);
                        }
                    }
                }
            }
        }
        else if (equation == 5)
        {
            // f(z)+g(z)+c: a1(z^n)+a2(z^m)+c
            var power1 = variables[1];
            var power2 = variables[3];
            var cofactor1 = variables[0];
            var cofactor2 = variables[2];
            double one_by_log_power;
            if (power2 > power1)
            {
                one_by_log_power = 1 / Math.Log(power2);
            }
            else
            {
                one_by_log_power = 1 / Math.Log(power1);
            }

            uint i = 2;
            // The orbit starts at 0, so the first step yields c when both powers are positive.
            double xx = 0;
            double xy = 0;
            var half_power1 = power1 / 2;
            var half_power2 = power2 / 2;
            double t2 = xx * xx + xy * xy;
            double angle, pow1, pow2;
            if (t2 > escape_value_sq)
            {
                iter = 1;

                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    angle = Math.Atan2(xy, xx);
                    pow1 = Math.Pow(t2, half_power1);
                    pow2 = Math.Pow(t2, half_power2);
                    xx = cofactor1 * (pow1 * Math.Cos(angle * power1)) + cofactor2 * (pow2 * Math.Cos(angle * power2)) + x;
                    xy = cofactor1 * (pow1 * Math.Sin(angle * power1)) + cofactor2 * (pow2 * Math.Sin(angle * power2)) + y;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);
                        i = escape_iter;
                    }
                }
            }
        }
        else if (equation == 6)
        {
            var power1 = variables[0];
            double nx, ny;
            var one_by_log_power = 1 / Math.Log(power1);
            uint i = 2;
            // z starts at 1; each step computes c·(z^p − p·z).
            double xx = 1;
            double xy = 0;
            var half_power1 = power1 / 2;
            double t2 = xx * xx + xy * xy;
            double angle, pow1;
            if (t2 > escape_value_sq)
            {
                iter = 1;
                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    angle = Math.Atan2(xy, xx);
                    pow1 = Math.Pow(t2, half_power1);
                    nx = pow1 * Math.Cos(angle * power1) - power1 * xx;
                    ny = pow1 * Math.Sin(angle * power1) - power1 * xy;
                    xx = nx * x - ny * y;
                    xy = nx * y + ny * x;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);
                        i = escape_iter;
                    }
                }
            }
        }
        else if (equation == 7)
        {
            var power1 = variables[0];
            var power2 = variables[2];
            var cofactor = variables[1];
            double one_by_log_power;
            if (power2 > power1)
            {
                one_by_log_power = 1 / Math.Log(power2);
            }
            else
            {
                one_by_log_power = 1 / Math.Log(power1);
            }
            double nx, ny;
            uint i = 2;
            // The starting point comes from variables[3] and variables[4] and is widened to
            // double.
            double xx = variables[3];
            double xy = variables[4];
            var half_power1 = power1 / 2;
            var half_power2 = power2 / 2;
            double t2 = xx * xx + xy * xy;

            if (t2 > escape_value_sq)
            {
                iter = 1;
                temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);

            }
            else
            {
                for (; i < escape_iter; ++i)
                {
                    var aaa = Math.Atan2(xy, xx);
                    var ab2 = Math.Pow(t2, half_power1);
                    var ab3 = Math.Pow(t2, half_power2);
                    nx = ab2 * Math.Cos(aaa * power1) + cofactor * ab3 * Math.Cos(aaa * power2);
                    ny = ab2 * Math.Sin(aaa * power1) + cofactor * ab3 * Math.Sin(aaa * power2);
                    xx = nx * x - ny * y;
                    xy = nx * y + ny * x;
                    t2 = xx * xx + xy * xy;
                    if (t2 > escape_value_sq)
                    {
                        iter = i;
                        temp = (int)((1 - Math.Log(Math.Log(t2) * 0.5) * one_by_log_power) * 2500);
                        i = escape_iter;
                    }
                }
            }

        }
        else if (equation == 8)
        {//Exponential z=exp(z)+c
            uint i = 0;
            var xx = x;
            var xy = y;
            for (; i < escape_iter; ++i)
            {
                // No smoothing term in this case, so escaped points return multiples of 2500.
                var t = Math.Exp(xx);
                xx = t * Math.Cos(xy) + x;
                xy = t * Math.Sin(xy) + y;
                if (xx * xx + xy * xy > escape_value_sq)
                {
                    iter = i;
                    i = escape_iter;
                }
            }
        }
        else if (equation == 9)
        {
            uint i = 1;
            var xx = x;
            var xy = y;
            var cx = variables[0];
            var cy = variables[1];
            var giveup = escape_iter / 2;
            var a2 = 0d;
            var b2 = 0d;
            for (; i < giveup; ++i)
            {

                a2 = xx;
                b2 = xy;
                var temp1 = xx * xx - xy * xy + cx;
                xy = 2 * xx * xy + cy;
                xx = temp1 * temp1 - xy * xy + cx;
                xy = 2 * temp1 * xy + cy;
                if (xx * xx + xy * xy > escape_value_sq)
                {
                    iter = i + 1;
                    i = giveup;
                    // This first estimate comes from the double-step state. The replay overwrites
                    // it when it confirms the escape; otherwise it is kept.
                    temp = (int)((1 - Math.Log(Math.Log(xx * xx + xy * xy) * 0.5) * rln2) * 2500);
                }
            }
            if (iter != 0)
            {
                i = iter * 2 - 2;
                xx = a2;
                xy = b2;
                for (; i < escape_iter; ++i)
                {
                    var temp1 = xx * xx - xy * xy;
                    xy = 2 * xx * xy + cy;
                    xx = temp1 + cx;
                    if (xx * xx + xy * xy > escape_value_sq)
                    {
                        iter = i;
                        i = escape_iter;

                        temp = (int)((1 - Math.Log(Math.Log(xx * xx + xy * xy) * 0.5) * rln2) * 2500);
                    }
                }
            }
        }
        // Same combination of iteration count and smooth fraction as the other methods, with
        // escaped points held at a minimum of 1.
        if (temp > 0)
        {
            iter = iter * 2500 + (uint)temp;
        }
        else
        {
            iter *= 2500;
            if (iter > -temp)
            {
                iter -= (uint)(-temp);
            }
            else if (iter != 0)
            {
                iter = 1;
            }
        }

        return iter;
    }

    #endregion
}
}
