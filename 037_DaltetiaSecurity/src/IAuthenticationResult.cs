/*
 * Carries the outcome of an authentication attempt together with a reason text.
 */
namespace Daltetia.Security
{
  public interface IAuthenticationResult
  {
    bool IsAuthenticated { get; }

    string Reason { get; }
  }
}
