using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Daltetia.Data;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// The captured state of a device (its entities), written with the data contract serializer.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Cataloguing")]
    public class DeviceSessionState
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DeviceSessionInfo DeviceInfo { get; set; }

        [DataMember]
        public Collection<EntityBase> AllEntities { get; set; }
    }
}
