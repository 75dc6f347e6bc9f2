/*
 * Builds a textual report of communication traffic into a StringBuilder the caller can extend.
 */
namespace Daltetia.IO
{
    public interface ICommunicationTrafficJournal 
    {
        System.Text.StringBuilder BuildReport();
    }
}
