/*
 * Converts decimal strings and doubles into two number forms: Trip values, and BigRat, a binary
 * fixed-point number whose value is n / 2^dp. It also computes cos, sin and exp of a Trip by
 * series over a factorial table that is filled once. BigRat values are parsed with a chosen number
 * of decimal digits, combined by arithmetic that lines up or scales the dp fields, and formatted
 * back to decimal text. Multiply, MultiplyByInt, SetPrec2 and Divide also pick the result's dp, so
 * that n does not keep growing across repeated operations. A separate globals class holds static
 * fields that any code in the program can read and write.
 */
namespace Fractal;

using System;
using System.Numerics;
using System.Windows.Forms;
using Microsoft.Win32;
using Triple;

public partial class MainForm : System.Windows.Forms.Form{

    /// <summary>
    /// Holds 0! through 81!, each as a Trip. The series loops run n up to Length - 1, so their last
    /// terms are x^80/80! for cos and x^81/81! for sin and exp.
    /// </summary>
    private static Trip[] factorial = new Trip[82];

    /// <summary>
    /// A static constructor runs before any static member of MainForm is first used, so the table
    /// is already filled when qcos, qsin or qexp runs.
    /// </summary>
    static MainForm() {
        factorial[0] = 1;
        for (int n = 1; n < factorial.Length; n++) { factorial[n] = factorial[n - 1] * n; }
    }

    /// <summary>
    /// cos, sin and exp of a Trip by their Taylor series on the factorial table. The callers'
    /// arguments stay within the escape radius, where the 81 terms reach full precision.
    /// </summary>
    private static Trip qcos(Trip x) {
        // pow starts at 1 and is multiplied by -x² at each step, so for n = 2k it holds (-1)^k
        // x^(2k), the numerator of the k-th cosine term.
        Trip x2 = x * x, pow = 1, sum = 1;
        for (int n = 2; n < factorial.Length; n += 2) { pow = -pow * x2; sum = sum + pow / factorial[n]; }
        return sum;
    }
    private static Trip qsin(Trip x) {
        // The same recurrence starts from x, so for n = 2k+1 pow holds (-1)^k x^(2k+1).
        Trip x2 = x * x, pow = x, sum = x;
        for (int n = 3; n < factorial.Length; n += 2) { pow = -pow * x2; sum = sum + pow / factorial[n]; }
        return sum;
    }
    private static Trip qexp(Trip x) {
        // A negative argument is taken as 1 / e^-x, so the series never cancels.
        if (x < 0) { return (Trip)1 / qexp(-x); }
        Trip pow = 1, sum = 1;
        for (int n = 1; n < factorial.Length; n++) { pow = pow * x; sum = sum + pow / factorial[n]; }
        return sum;
    }

    /// <summary>
    /// The value is n / 2^dp. For example, n = 1536 with dp = 10 is 1.5. When two BigRats have
    /// different dp, the one with more places is shifted down before they are combined.
    /// </summary>
    public struct BigRat {
        internal BigInteger n { get; set; }
        internal int dp { get; set; }
        public BigRat(BigInteger N, int DP) { n = N; dp = DP; }
        const double logof2 = .69314718055994530941723212145818;
        const double logof10 = 2.3025850929940456840179914546844;
        const double rlogof2 = 1 / logof2;

        public static double ToDouble(BigRat J) {
            return (double)J.n / Math.Pow(2, J.dp);
            }
        /// <summary>
        /// Scales J1 so that the integer part of J1·2^dp has about aprec·10/3 bits. For example,
        /// aprec 30 gives 100 bits.
        /// </summary>
        public static BigRat DoubleToBigRat(double J1,int aprec){
            int delta = aprec*10/3 ;
            // Zero has no logarithm and gets the dp of a number near 1.
            int delta2 = J1 == 0 ? delta : -(int)(Math.Log10(Math.Abs(J1))/Math.Log10(2))+delta;
            // Example: J1 = 1000 with aprec 30 gives log2 ≈ 9.97, truncated to 9, so dp = 100 - 9
            // = 91 and n ≈ 2^101. The BigInteger cast drops any fraction left below the last
            // binary place.
            return new BigRat((BigInteger)(J1 * Math.Pow(2, delta2)), delta2);
            }
        /// <summary>
        /// Parses an optionally signed decimal with an optional exponent into a BigRat with about
        /// aprec+1 significant decimal digits. Trace for "1.5" with aprec 3: sum = 15 and radix =
        /// 1. Scaling gives sum = 1500 and radix = 3, then dp3 = 10 and n = 1500·1024/1000 = 1536.
        /// </summary>
        public static BigRat StringToBigRat(string s,int aprec){
            // (int)(aprec/log10 2)+1 turns decimal places into binary places. For example, aprec
            // 30 gives 100.
            BigRat w = new BigRat(0, (int)(aprec/Math.Log10(2))+1);
            string si;
            int radix = 0; BigInteger sum = 0; BigInteger pow = 0; int sign = 1; int e = 0; short num;
            int j = s.Length;
            // The exponent is read from the end of the string. An E second, third or fourth from
            // the last character marks an exponent of 1, 2 or 3 characters, which may include a
            // minus sign, and j is cut back to the mantissa.
            if (j >= 3 && s.Substring(j - 2, 1) == "E" | s.Substring(j - 2, 1) == "e") { e = Convert.ToInt32(s.Substring(j - 1, 1)); j += -2; }
            if (s.Length >= 4 && s.Substring(s.Length - 3, 1) == "E" | s.Substring(s.Length - 3, 1) == "e") { e = Convert.ToInt32(s.Substring(j - 2, 2)); j += -3; }
            if (s.Length >= 5 && s.Substring(s.Length - 4, 1) == "E" | s.Substring(s.Length - 4, 1) == "e") { e = Convert.ToInt32(s.Substring(s.Length - 3, 3)); j += -4; }
            for (int i = 0; i < j; i++) {
                si = s.Substring(i, 1);
                if (si != "-" & si != ".") {
                    // Any character other than a digit, '-' or '.' (for example '+' or a space)
                    // makes Convert.ToInt16 throw FormatException.
                    num = Convert.ToInt16(si);
                    sum = sum * 10 + num;
                } else {
                    if (si == "-") { sign = -1; };
                    // radix counts the digits after the point. For "12.345", j = 6 and i = 2, so
                    // radix = 3. Once the exponent is subtracted, the value is sign·sum/10^radix.
                    if (si == ".") { radix = j - 1 - i; };
                }
            }
            radix += -e;
            if (radix < 0) { sum *= BigInteger.Pow(10, -radix); radix = 0; }
            // Zero input returns n = 0 with the dp a number near 1 gets, so adding to it keeps
            // as many binary places as adding to any other centre.
            if (sum !=0L) {
                int dp2 = (int)BigInteger.Log10(sum);
                // Brings sum to aprec+1 significant digits and moves radix by the same power of
                // ten, so only digits beyond that are lost. Digits before the point are kept, so
                // radix stays at zero or above.
                if (dp2 > aprec) {
                    int trim2 = Math.Min(dp2 - aprec, radix);
                    sum = BigInteger.Divide(sum, BigInteger.Pow(10, trim2));
                    radix += -trim2;
                } else if (dp2 < (aprec)) {
                    int splash2 = aprec - dp2;
                    sum = BigInteger.Multiply(sum, BigInteger.Pow(10, splash2));
                    radix += splash2;
                }
                // dp3 is the number of binary places needed for radix decimal places, plus one.
                // Multiplying by 2^dp3 and then dividing by 10^radix only truncates bits beyond
                // that precision.
                int dp3 = (int)(radix/Math.Log10(2))+1;
                pow = BigInteger.Pow(2, dp3);
                sum = BigInteger.Divide(BigInteger.Multiply(sum, pow), BigInteger.Pow(10, radix));
                if (sign < 0) { sum = -sum; }
                w = new BigRat(sum, dp3);
            }
            return w;
        }
        /// <summary>
        /// Parses a string in the same way as StringToBigRat, but targets a Trip. The digits are
        /// first widened to 20, converted to a binary numerator sum over pow = 2^dp3, trimmed to
        /// about 62 bits, and then passed to Trip in pieces.
        /// </summary>
        public static Trip StringToTriple(string s) {
            Trip w = (Trip)0L;
            string si;
            int radix = 0; BigInteger sum = 0; BigInteger pow = 0; int sign = 1; int e = 0; short num;
            int j = s.Length;
            if (j >= 3 && s.Substring(j - 2, 1) == "E" | s.Substring(j - 2, 1) == "e") { e = Convert.ToInt32(s.Substring(j - 1, 1)); j += -2; }
            if (s.Length >= 4 && s.Substring(s.Length - 3, 1) == "E" | s.Substring(s.Length - 3, 1) == "e") { e = Convert.ToInt32(s.Substring(j - 2, 2)); j += -3; }
            if (s.Length >= 5 && s.Substring(s.Length - 4, 1) == "E" | s.Substring(s.Length - 4, 1) == "e") { e = Convert.ToInt32(s.Substring(s.Length - 3, 3)); j += -4; }
            for (int i = 0; i < j; i++) {
                si = s.Substring(i, 1);
                if (si != "-" & si != ".") {
                    num = Convert.ToInt16(si);
                    sum = sum * 10 + num;
                } else {
                    if (si == "-") { sign = -1; };
                    if (si == ".") { radix = j - 1 - i; };
                }
            }
            radix += -e;
            // As in StringToBigRat, a negative radix becomes trailing zeros of sum.
            if (radix < 0) { sum *= BigInteger.Pow(10, -radix); radix = 0; }
            if (sum !=0L) {
                var dp2 = BigInteger.Log10(sum);
                // As in StringToBigRat, a short sum is brought to 20 digits (about 66 bits) and
                // radix moved by the same power of ten, so the division keeps enough bits.
                if (dp2 < 19) {
                    int splash2 = 19 - (int)dp2;
                    sum = BigInteger.Multiply(sum, BigInteger.Pow(10, splash2));
                    radix += splash2;
                }
                pow = BigInteger.Pow(10, radix);
                // Unlike StringToBigRat, no extra place is added here. For example, radix 19 gives
                // dp3 = (int)63.1 = 63.
                int dp3 = (int)(radix/Math.Log10(2));
                if (dp3 > 0) {
                    pow = BigInteger.Pow(2, dp3);
                    sum = BigInteger.Divide(BigInteger.Multiply(sum, pow), BigInteger.Pow(10, radix));
                } else {
                    pow = BigInteger.Pow(2, -dp3);
                    sum = BigInteger.Divide(BigInteger.Multiply(sum, BigInteger.Pow(10, -radix)), pow);
                }
                // Keeps sum near 62 significant bits, lowering pow and dp3 by the same shift so
                // that sum / pow keeps its value. pow stays at 1 or above, so a value of 2^62 or
                // more keeps all its bits.
                int shift = Math.Min((int)(BigInteger.Log(sum)*rlogof2)-62, dp3);
                if (shift > 0) {
                    sum = BigInteger.Divide(sum, BigInteger.Pow(2, shift));
                    pow = BigInteger.Divide(pow, BigInteger.Pow(2, shift));
                    dp3 += -shift;
                }
                sum = BigInteger.Add(sum, BigInteger.Pow(2, 1));//round off excess bit
                // shift1 is about the bit length of sum. The next lines cut sum into four bit
                // fields at shift1/4, shift1/2 and 3·shift1/4. For example, shift1 = 62 gives cuts
                // at 15, 31 and 46, so the fields are bits 0–14, 15–30, 31–45, and 46 upward.
                int shift1 = (int)(BigInteger.Log(sum) * rlogof2);
                int shifta=shift1 / 4;
                int shiftb = shift1 / 2;
                int shiftc = shiftb + shifta;
                // The identity sum = sumlo + sumlo2 + sumlo3 + sumhi3 holds, and each piece
                // carries only about a quarter of sum's significant bits into its conversion to
                // Trip.
                BigInteger sumhi= BigInteger.Multiply(BigInteger.Divide(sum, BigInteger.Pow(2, shifta)) , BigInteger.Pow(2, shifta));
                BigInteger sumlo = BigInteger.Subtract(sum, sumhi);
                BigInteger sumhi2 = BigInteger.Multiply(BigInteger.Divide(sumhi, BigInteger.Pow(2, shiftb)) , BigInteger.Pow(2, shiftb));
                BigInteger sumlo2 = BigInteger.Subtract(sumhi, sumhi2);
                BigInteger sumhi3 = BigInteger.Multiply(BigInteger.Divide(sumhi2, BigInteger.Pow(2, shiftc)) , BigInteger.Pow(2, shiftc));
                BigInteger sumlo3 = BigInteger.Subtract(sumhi2, sumhi3);
	            // The low pair and the high pair are each divided by pow separately and then
	            // added. The combined result equals sum / pow as computed in Trip arithmetic.
	            w = (Trip)sumlo2 + (Trip)sumlo;
	            Trip w2=(Trip)sumlo3 + (Trip)sumhi3;
                w2=w2 / (Trip)pow;
                w = w / (Trip)pow;
                w = w + w2;
                if (sign < 0) { w = -w; }
            }
            return w;
        }
        /// <summary>
        /// Prints floor(log10(2)·dp) decimal places, which are the digits the binary places can
        /// resolve. Too few integer digits for that many places gives mantissa-and-exponent form.
        /// For example, n = 1536 with dp = 10 prints "1.500". A value that gives n2 = 1 with pow2 =
        /// 3 prints "1.E-3".
        /// </summary>
        public static string ToString(BigRat j) {
            BigInteger pow = BigInteger.Pow(2, j.dp);
            int pow2 = (int)(Math.Log10(2) * j.dp);
            BigInteger n2 = BigInteger.Divide(BigInteger.Multiply(j.n, BigInteger.Pow(10, pow2)), pow);
            string str2 = n2.ToString();
            int sl = str2.Length;
            int q = 0;
            // q skips the leading '-', so the digit count and the split position ignore the sign.
            if (n2 < 0) { q = 1; };
            if (pow2 != 0) {
                if (pow2 < sl - q) {
                    str2 = str2.Substring(0, str2.Length - pow2) + "." + str2.Substring(str2.Length - pow2, pow2);
                } else {
                    str2 = str2.Substring(0, q + 1) + "." + str2.Substring(q + 1, str2.Length - q - 1);
                    if ((sl - q - pow2 - 1) != 0) { str2 = str2 + "E" + Convert.ToString(sl - q - pow2 - 1); }
                }
            } else if (sl - q >= 6) {
                // With no decimal places, an integer of six or more digits is shown as one digit,
                // a point, the rest of the digits, and a positive exponent. For example, 1234567
                // prints "1.234567E6".
                str2 = str2.Substring(0, q + 1) + "." + str2.Substring(q + 1, str2.Length - q - 1);
                if ((sl - q - pow2 - 1) != 0) { str2 = str2 + "E" + Convert.ToString(sl - q - pow2 - 1); }
            }
            return str2;
        }
        /// <summary>
        /// SquareD, MultiplyD and xy2D work on bare numerators that share the scale d. Because the
        /// product of two numbers scaled by d is divided once by d, the result is scaled by d
        /// again. A zero operand returns zero without any multiplication.
        /// </summary>
        public static BigInteger SquareD(BigInteger j, BigInteger d) {
            BigInteger m;
            if (j != 0L) {
                m = BigInteger.Divide(BigInteger.Multiply(j, j), d);
            } else { m = j; }
            return m;
        }
        public static BigInteger MultiplyD(BigInteger m1,BigInteger m2, BigInteger d) {
            BigInteger m;
            if (m1 != 0L & m2 != 0L) {
                m = BigInteger.Divide(BigInteger.Multiply(m1, m2), d);
            } else { m = 0; }
            return m;
        }
        /// <summary>
        /// Returns 2·m1·m2/d. The quotient is truncated before doubling, so the result is always
        /// even.
        /// </summary>
        public static BigInteger xy2D(BigInteger m1, BigInteger m2, BigInteger d) {
            return BigInteger.Multiply(BigInteger.Divide(BigInteger.Multiply(m1, m2), d),2);
            }
        /// <summary>
        /// n²/2^(2dp) is reduced to n²/2^dp over 2^dp, so the result keeps the input's dp.
        /// </summary>
        public static BigRat Square(BigRat j) {
            BigRat m;
            if (j.n != 0L) {
                BigInteger l = BigInteger.Multiply(j.n, j.n);
                l = BigInteger.Divide(l, BigInteger.Pow(2, j.dp));
                m = new BigRat(l, j.dp);
            } else { m = j; }
            return m;
        }
        /// <summary>
        /// The exact product has dp1+dp2 places. Dividing by 2^(d2/2) leaves ceil(d2/2) places, so
        /// operands at 100 places give a result at 100 places rather than 200.
        /// </summary>
        public static BigRat Multiply(BigRat m1, BigRat m2) {
            BigRat m;
            if (m1.n != 0L & m2.n != 0L) {
                BigInteger n3 = BigInteger.Multiply(m1.n, m2.n);
                int d2=(m1.dp + m2.dp);
                int dd=d2 / 2;
                n3 = BigInteger.Divide(n3, BigInteger.Pow(2, dd));
                d2 += -dd;
                m = new BigRat(n3, d2);
            } else { m = new BigRat(0, (m1.dp + m2.dp) / 2); }
            return m;
        }
        /// <summary>
        /// For positive m2, shift is about floor(log2 m2). n is multiplied by m2 and then divided
        /// by 2^shift while dp drops by shift, which keeps the value and n's length. For example,
        /// m2 = 10 gives shift 3 and n·10/8 over 2^(dp-3).
        /// </summary>
        public static BigRat MultiplyByInt(BigRat m1,int m2) {
            BigRat m;
            if (m1.n != 0L & m2 != 0) {
                int shift = (int)(Math.Log(m2)*rlogof2);
                BigInteger n3 = BigInteger.Multiply(m1.n, m2);
                int d2 = m1.dp-shift;
                n3 = BigInteger.Divide(n3, BigInteger.Pow(2, shift));
                m = new BigRat(n3, d2);
            } else { m = new BigRat(0, m1.dp); }
            return m;
        }
        /// <summary>
        /// Computes 2·m1·m2 like Multiply, removing one binary place instead of multiplying by 2.
        /// There is no zero test, and zero operands give n = 0.
        /// </summary>
        public static BigRat xy2(BigRat m1, BigRat m2) {
            BigInteger n3 = BigInteger.Multiply(m1.n, m2.n);
            int d2 = (m1.dp + m2.dp)-1;
            int dd = d2 / 2;
            n3 = BigInteger.Divide(n3, BigInteger.Pow(2, dd));
            d2 += -dd;
            return new BigRat(n3, d2);
        }
        /// <summary>
        /// The dividend is scaled by 2^w0 before the integer division, and w0 is added to dp to
        /// balance it. Working through the sizes, the quotient ends up with about as many bits as
        /// the shorter of the two numerators. A zero divisor, like a zero dividend, returns n = 0
        /// at the mean dp.
        /// </summary>
        public static BigRat Divide(BigRat m1,BigRat m2) {
            BigRat m;
            if (m1.n != 0L & m2.n != 0L) {
                // The natural log is truncated to an integer before scaling to base 2, so w1 and
                // w2 are coarse bit counts, never below 1.
                int w1 = (int)((int)BigInteger.Log(BigInteger.Abs(m1.n)) * rlogof2);
                if (w1 < 1) { w1 = 1; }
                int w2 = (int)((int)BigInteger.Log(BigInteger.Abs(m2.n)) * rlogof2);
                if (w2 < 1) { w2 = 1; }
                int w0;
                if (w2 < w1) { w0 = 2 * w2 - w1; } else { w0 = w2; }

                BigInteger n3 = BigInteger.Divide(BigInteger.Multiply(m1.n, BigInteger.Pow(2, w0)), m2.n);
                int d2 = m1.dp - m2.dp+w0;
                m = new BigRat(n3, d2);
            } else { m = new BigRat(0, (m1.dp + m2.dp) / 2); }
            return m;
        }
        /// <summary>
        /// Aligns to the smaller dp by shifting the other numerator down, which drops its extra low
        /// bits. For example, 3/2^2 + 5/2^4 gives 5/4 → 1 and a result of 4/2^2 = 1, not 1.0625.
        /// </summary>
        public static BigRat Add(BigRat m1, BigRat m2) {
            int d=0; BigInteger n2=0;
            if (m1.dp > m2.dp) {
                int pow = m1.dp - m2.dp;
                BigInteger n4 = BigInteger.Divide(m1.n, BigInteger.Pow(2, pow));
                d = m2.dp;
                n2 = BigInteger.Add(n4, m2.n);
            } else if (m1.dp < m2.dp) {
                int pow2 = m2.dp - m1.dp;
                BigInteger n3 = BigInteger.Divide(m2.n, BigInteger.Pow(2, pow2));
                d = m1.dp;
                n2 = BigInteger.Add(n3, m1.n);
            } else {
                d = m1.dp;
                n2 = BigInteger.Add(m1.n, m2.n);
            }
            return new BigRat(n2, d);
        }
        /// <summary>
        /// Aligns the two numerators as Add does and keeps the order m1 − m2 in each branch.
        /// </summary>
        public static BigRat Subtract(BigRat m1, BigRat m2) {
            int d = 0; BigInteger n2 = 0;
            if (m1.dp > m2.dp) {
                int pow = m1.dp - m2.dp;
                BigInteger n4 = BigInteger.Divide(m1.n, BigInteger.Pow(2, pow));
                d = m2.dp;
                n2 = BigInteger.Subtract(n4, m2.n);
            } else if (m1.dp < m2.dp) {
                int pow2 = m2.dp - m1.dp;
                BigInteger n3 = BigInteger.Divide(m2.n, BigInteger.Pow(2, pow2));
                d = m1.dp;
                n2 = BigInteger.Subtract(m1.n, n3);
            } else {
                d = m1.dp;
                n2 = BigInteger.Subtract(m1.n, m2.n);
            }
            return new BigRat(n2, d);
        }
        /// <summary>
        /// Estimates the bit length of |n| using the truncated natural log. For n = 2^100, ln ≈
        /// 69.3 → 69 → 99.5 → 99.
        /// </summary>
        public static int GetPrec2(BigRat m) {
            return (int)((int)BigInteger.Log(BigInteger.Abs(m.n)) * rlogof2);
        }
        /// <summary>
        /// Shifts n so that its estimated bit count is aprec2, moving dp by the same amount so that
        /// n/2^dp keeps its value. Shrinking drops low bits, and w is a struct copy, so m is left
        /// unchanged.
        /// </summary>
        public static BigRat SetPrec2(BigRat m, int aprec2) {
            BigRat w = m;
            int j = (int)((int)BigInteger.Log(BigInteger.Abs(m.n)) * rlogof2) - aprec2;
            if (j > 0) {
                w.n = BigInteger.Divide(w.n, BigInteger.Pow(2, j));
                w.dp = w.dp - j;
            } else if (j < 0) {
                w.n = BigInteger.Multiply(w.n, BigInteger.Pow(2, -j));
                w.dp = w.dp - j;
            }
            return w;
        }
    }

    public struct RECT{
         public int Left;  public int Top;  public int Right; public int Bottom;}
}

    #region global variables
    /// <summary>
    /// Every member is static, so each field holds one value shared by all code in the program
    /// rather than one per instance.
    /// </summary>
    internal class globals{
    public static int aprec = 0, formratio = 0, xwindowsize = 0, ywindowsize = 0, equate = 0, island = 0, loading = 0, lastkeyframe = 0, outputformat = 0;
    public static uint escape;
    public static string stitcherfile = null, outputfilename = null, outputfolder = null;
    public static float fps = 0f, cx = 0f, cy = 0f;
    public static Trip xcentert, ycentert, xleftt, ytopt, pit, pit2;
    public static System.Quadruple mixing, mixing2, mixing3, mixinglog, xcenterq, ycenterq, xleftq, ytopq, pxcenterq, pycenterq;

    // Settings
    public static int xres = 640, yres = 480, outputindex = 10000, stitchme = 0, imageformat = 0, precision = 0;
    /// <summary>
    /// filenames, linkers and timebetween each have a fixed length of 32, so index 32 or above
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static string[] filenames = new string[32];
    public static int[]  linkers = new int[32];
    public static float[] timebetween = new float[32];
    public static float[] polynomial = new float[4], lambdas = new float[5];
    public static bool supersample = false, biggraph = false,dither=true, cmyk = false, deepcolor = false, perturb = false, resizing = false;
    /// <summary>
    /// stitch_xq, stitch_yq and pbsize each hold two entries, at indexes 0 and 1.
    /// </summary>
    public static System.Quadruple[] stitch_xq = new System.Quadruple[2];
    public static System.Quadruple[] stitch_yq = new System.Quadruple[2];
    public static int[] pbsize = new int[2];
    #endregion
    public static Julia fJulia = null;
    public static int resmode = 0;
    public static bool winmaximized = false;
    }
