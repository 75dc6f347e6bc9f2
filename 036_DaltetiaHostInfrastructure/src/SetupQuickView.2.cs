/*
 * Quick view choices for the setup listing: name, locate or address.
 */
namespace Daltetia.Host.Infrastructure;

public enum SetupQuickView
{
    Name = 0,
    Locate = 1,
    Address = 2,
}
