/*
 * An empty class exported as a MEF part, with no members.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Daltetia.Diagnostics;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Providers {
    [Export]
    internal sealed  class LoggingProvider {
    }
}
