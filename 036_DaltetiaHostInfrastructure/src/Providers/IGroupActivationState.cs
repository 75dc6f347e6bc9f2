/*
 * Internal contract for a group's activation flag and member count.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    internal interface IGroupActivationState
    {
        bool IsActivated { get; set; }
        int MemberCount { get; }
    }
}
