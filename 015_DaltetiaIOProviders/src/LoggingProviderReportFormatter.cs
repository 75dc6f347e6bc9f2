/*
 * Builds a text report from a list of log items: a count header, then one line per item giving
 * time stamp, source and message. When a message is non-empty it is repeated between two resource
 * strings. With no items, a single resource-text line is written instead.
 */
using Daltetia.IO.Providers.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daltetia.IO.Providers
{
    internal sealed class LoggingProviderReportFormatter
    {
        public StringBuilder Build()
        {
            var items = new List<LogItem>();

            var sb = new StringBuilder();
            if (items.Any())
            {
                sb.AppendFormat(Resources.String27, items.Count);
                sb.AppendLine();

                foreach (var item in items)
                {
                    sb.AppendFormat(string.Format("{0} : {1}  {2}", item.TimeStamp, item.Source, item.Message));

                    // An empty or null message only terminates the item line, so no framed block
                    // appears for it.
                    if (!string.IsNullOrEmpty(item.Message))
                    {
                        sb.Append(Resources.String25);
                        sb.AppendLine();
                        sb.AppendLine(item.Message);
                        sb.AppendLine(Resources.String29);
                    }
                    else
                        sb.AppendLine();
                }
            }
            else
            {
                sb.AppendFormat(Resources.String28);
                sb.AppendLine();
            }

            return sb;
        }
    }
}
