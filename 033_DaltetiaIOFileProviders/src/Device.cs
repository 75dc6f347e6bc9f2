/*
 * Holds one device entry: name, interface number, handle, model, object-method and user-data
 * lists, and PresetObjectmethodss, another Objectmethod list.
 */
using System.Collections.Generic;

namespace Daltetia.IO.File.Providers
{
    public class Device
    {
        public string Name { get; set; }
        public int InterfaceNumber { get; set; }
        public uint DeviceHandle { get; set; }
        public Model Model { get; set; }
        public List<Objectmethod> ObjectMethods { get; set; }
        public List<Userdata> UserData { get; set; }
        public List<Objectmethod> PresetObjectmethodss { get; set; }
    }
}
