using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Permissions;
using System.Windows;

namespace Daltetia.Host.Infrastructure.Providers
{
    [SecurityCritical]
    [UIPermission(SecurityAction.InheritanceDemand, Clipboard = UIPermissionClipboard.AllClipboard)]
    public sealed class CopyBinaryDataToClipboardProvider
    {
        internal const String Key = "BinaryData";

        private readonly BinaryFormatter _formatter;

        public bool SetData(Object source){
            
            if (source == null) return false;

            try {
                using (var mc = new MemoryStream()) {

                    this._formatter.Serialize(mc, source);

                    Clipboard.SetData(Key, mc.ToArray());
                }

                return true;
            }
            catch (COMException) {
                return false;
            }
        }

        public CopyBinaryDataToClipboardProvider() {
            this._formatter = new BinaryFormatter();
        }
    }

    [SecurityCritical]
    [UIPermission(SecurityAction.InheritanceDemand, Clipboard = UIPermissionClipboard.AllClipboard)]
    public sealed class FetchBinaryDataFromClipboardProvider
    {
        public bool TryFetch(out Object @object){

            if (!Clipboard.ContainsData(CopyBinaryDataToClipboardProvider.Key)) {
                @object = null;
                return false;
            }

            var data = Clipboard.GetData(CopyBinaryDataToClipboardProvider.Key) as Byte[];

            if (data == null) {
                @object = null;
                return false;
            }

            using (var ms = new MemoryStream(data)) {

                var formatter = new BinaryFormatter();

                @object = formatter.Deserialize(ms);
            }

            return @object != null;
        }

    }
}
