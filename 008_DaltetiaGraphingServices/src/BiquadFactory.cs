/*
 * Supplies the unity biquad (a0 = 1, all other terms 0) used as a pass-through result.
 */
namespace Daltetia.Graphing.Services {
  internal sealed class BiquadFactory {
    public Biquad CreateNullBiquad() {
      return new Biquad(1,0,0,0,0);
    }
  }
}
