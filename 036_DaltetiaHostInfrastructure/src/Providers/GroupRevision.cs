/*
 * Four kinds of group change, with Add as the zero value.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    internal enum GroupRevision { Add, Remove, Restore, Imobolize}
}
