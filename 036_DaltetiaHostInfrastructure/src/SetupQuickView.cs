/*
 * Enum of three setup quick views: Name, Locate and Address.
 */
namespace Daltetia.Host.Infrastructure;

public enum SetupQuickView {
    Name,
    Locate,
    Address
}
