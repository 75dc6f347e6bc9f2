/*
 * Enum of three tune sub-views, implicitly numbered 0 to 2.
 */
namespace Daltetia.Host.Infrastructure;

public enum TuneSubViews {
    ChannelEq,
    GroupChannelEq,
    ChannelLogs
}
