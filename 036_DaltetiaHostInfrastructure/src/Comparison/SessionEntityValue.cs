using System;
using System.Collections.Generic;
using System.Dynamic;
using System.ServiceModel;

namespace Daltetia.Host.Infrastructure.Comparison
{
    /*
     * This class is stored as an IEnumerable of SessionEntityValues
     * This enables us to load multiple concrete DriveModule types
     * (i.e. DriveModule120, DriveModule130, etc.) with separate Model interpretations.
     */

    public sealed class SessionEntityValue
    {
        public uint ObjectNumber { get; set; }
        public uint MethodNumber { get; set; }
        public ushort LayerNumber { get; set; }
        /// <summary>
        /// AppliedValue is an untyped object. AppliedValueDisplay is a separate string and is not
        /// derived from it here.
        /// </summary>
        public object AppliedValue { get; set; }
        public string EntityTypeName { get; set; }
        public string OriginalClassName { get; set; }
        public bool HasDisplayNameMapping { get; set; }

        public string AppliedValueDisplay { get; set; }
    }
}
