using System;
using System.Collections.Generic;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// A saved session as loaded for applying: its details, database files and devices.
    /// </summary>
    public class SessionReadModel
    {
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastEdited { get; set; }
        public string CreatedBy { get; set; }
        public string LastEditedBy { get; set; }
        public IEnumerable<SessionDatabaseInformation> SessionDatabaseFiles { get; set; }
        public List<byte[]> Screenshots { get; set; }
        public Dictionary<string, string> RackLocationNameMap { get; set; }
        public List<SessionDevice> SessionDevices { get; set; }
    }
}
