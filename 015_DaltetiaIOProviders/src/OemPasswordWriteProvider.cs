/*
 * Writes a password to the device with SetState on object 1, method 9, data type 0. Connections
 * that are not an IGarsanixEndpoint are ignored.
 */
using System.ComponentModel.Composition;
using System.Text;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IOemPasswordWriteProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OemPasswordWriteProvider :  IOemPasswordWriteProvider
    {
        public void Write(IConnection connection, string password)
        {
            IGarsanixEndpoint endpoint = connection as IGarsanixEndpoint;
            if (endpoint == null)
                return;

            // A null password is sent as an empty byte array. Encoding.ASCII turns each non-ASCII
            // character into '?'.
            var passwordBytes = Encoding.ASCII.GetBytes(password ?? "");
            endpoint.SetState(1, 9, 0, passwordBytes); //(ObjectNo,MethodNo,Datatype,Payload)
        }
    }
}
