using System;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// retrieves info about a sourcing &amp; production person when given a document they recieved
    /// </summary>
    public interface IPublicLbraryInfo
    {
        /// <summary>
        /// version info from party A
        /// </summary>
        String OemVersionNo { get; set; }
        /// <summary>
        /// date of lib info
        /// </summary>
        DateTime Date { get; set; }
        /// <summary>
        /// name of library
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// name of company
        /// </summary>
        String Company { get; set; }
        /// <summary>
        /// company website
        /// </summary>
        String WebsiteUrl { get; set; }
        /// <summary>
        /// id of library
        /// </summary>
        Guid SerialNo { get; set; }
    }
}
