/*
 * Decides whether an all-pass filter counts as activated by comparing a gain with the fixed
 * ActivationGain.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IAllPassFilterPolicyProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  sealed class DefaultAllPassFilterPolicyProvider :
    IAllPassFilterPolicyProvider
  {
    public double
      ActivationGain
    {
      get { return -15.2; }
    }

    public bool 
      IsActivated(double gain)
    {
      // The comparison is inclusive: -15.2 returns true and -15.0 returns false.
      return gain <= ActivationGain;
    }
  }
}
