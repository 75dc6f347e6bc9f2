/*
 * Describes an authentication outcome as a success flag plus a reason string.
 */
namespace Daltetia.Security
{
    public interface IAuthenticationResult
    {
        bool IsAuthenticated { get; }

        string Reason { get; }
    }
}
