using System;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Type to specify a particular subform. 
    /// 
    /// Permits a form to control what a subform displays, even though formNavigation may change the context. 
    /// </summary>
    [DefaultValue(GraphView.Current)]
    public enum GraphView {
        /// <summary>
        /// Current is 0 and the DefaultValue, so an unset view leaves the choice to the recipient.
        /// </summary>
        [Description("Specifies the recipient determines what graph to show")]
        Current = 0,
        [Description("Specifies the recipient module show the EQ curves")]
        Eq = 1,
        /// <summary>
        /// Eq and Xover are fixed at 1 and 2.
        /// </summary>
        [Description("Specifies the recipient module show the XOver curves")]
        Xover = 2,
    }
}
