/*
 * Exposes a communication traffic report as a StringBuilder.
 */
using System.Text;

namespace Daltetia.IO
{
    public interface ICommunicationTrafficJournal
    {
        StringBuilder BuildReport();
    }
}
