/*
 * Holds one s-domain section for XoverCoefficientsCalculator: cd0 and cd1 feed the denominator
 * terms, and cn0, cn1 and cn2 the numerator terms.
 */
namespace Daltetia.Graphing.Services {
  struct Splane {
    public double cd0;
    public double cd1;
    public double cn0;
    public double cn1;
    public double cn2;
    public Splane( double cd0, double cd1, double cn0, double cn1, double cn2 ) {
      this.cd0 = cd0;
      this.cd1 = cd1;
      this.cn0 = cn0;
      this.cn1 = cn1;
      this.cn2 = cn2;
    }
    public override string ToString() {
      return string.Format( "cd0: {0:F7}  cd1: {1:F7}  cn0: {2:F7}  cn1: {3:F7}  cn2: {4:F7}", cd0, cd1, cn0, cn1, cn2 );
    }
  }
}
