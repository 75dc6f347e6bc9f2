/*
 * Carries the text reason why reading a file failed.
 */
namespace Daltetia.Host.Infrastructure
{
    public sealed class FileReadError
    {
        public string ErrorReason { get; set; }
    }
}
