/*
 * Choices for what identifies a drive module in a listing.
 */
namespace Daltetia.Host.Infrastructure;

public enum DriveModuleDisplayChoice
{
    Name = 0,
    IpAddress = 1,
    Locate = 2,
    Model = 3,
}
