namespace Fractal
{
    // Modal dialog for equation 7, z = c·(z^p1 + k·z^p2): globals.lambdas [0] first power,
    // [1] factor k, [2] second power, [3] and [4] the starting z.
    public class Lambda2 : NumberDialog
    {
        public Lambda2()
            : base("Lambda", "z = c·(z^first + factor·z^second)", globals.lambdas,
                   "First power", "Factor", "Second power", "Start z, real", "Start z, imaginary")
        {
        }
    }
}
