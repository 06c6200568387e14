namespace Fractal
{
    // Modal dialog for equation 5, a·z^b + d·z^g + c: globals.polynomial [0] a, [1] b, [2] d, [3] g.
    public class Polynomial : NumberDialog
    {
        public Polynomial()
            : base("Polynomial", "a·z^b + d·z^g + c", globals.polynomial, "a (factor of z^b)", "b (power)", "d (factor of z^g)", "g (power)")
        {
        }
    }
}
