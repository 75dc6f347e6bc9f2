namespace Daltetia.Diagnostics
{
    using System.ComponentModel;
    /// <summary>
    /// Represents the severtity of a log information item which specifies the technical impact of the information 
    /// on system operation. Higher severity represents more serious impact.
    /// </summary>
    public enum LogItemSeverity
    {
        /// <summary>
        /// Members are declared in this order, so Warning is 0 and Information is 3; the numeric
        /// values do not rise with severity.
        /// </summary>
        [Description("A problem has been detected that can be resolved by Technical Support team")]
        Warning,

        [Description("A serious problem has been detected that can be resolved by Technical Support team or Software Developer")]
        Error,
        
        [Description("A exception has occurred requiring Software Developer's attention")]
        Exception,
        
        [Description("Important information to help technicians")]
        Information,

        [Description("A fatal problem has been detected requiring Software Developer's attention")]
        Fatal,

        [Description("Detailed information to help Software Developers")]
        Debug
    }
}
