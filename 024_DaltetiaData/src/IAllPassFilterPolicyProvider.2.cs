/*
 * Contract giving an activation gain and whether a given gain activates.
 */
namespace Daltetia.Data
{
    public interface IAllPassFilterPolicyProvider
    {
        bool IsActivated(double gain);

        double ActivationGain { get; }
    }
}
