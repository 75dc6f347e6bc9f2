namespace Daltetia.Data
{
  /// <summary>
  /// Tells what level of gain applies a specific signal processing action
  /// </summary>
  public interface IAllPassFilterPolicyProvider
  {
    /// <summary>
    /// Implementations decide how gain relates to ActivationGain.
    /// </summary>
    bool IsActivated(double gain);
    double ActivationGain { get; }
  }
}
