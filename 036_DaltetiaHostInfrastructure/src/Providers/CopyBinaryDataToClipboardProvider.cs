/*
 * Moves an object graph through the clipboard as bytes. The copy provider serializes the object
 * with a BinaryFormatter and stores the byte array under the shared Key format. The fetch provider
 * reads that byte array back and deserializes it through a binder that admits only a fixed set of
 * types. The two classes share nothing but Key, so a fetch succeeds only when a byte array sits
 * under that name.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using Daltetia.Host.Infrastructure.Serializeable;

namespace Daltetia.Host.Infrastructure.Providers
{
    [SecurityCritical]
    [UIPermission(SecurityAction.InheritanceDemand, Clipboard = UIPermissionClipboard.AllClipboard)]
    public sealed class CopyBinaryDataToClipboardProvider
    {
        internal const String Key = "BinaryData";

        private readonly BinaryFormatter _formatter;

        /// <summary>
        /// Returns false for null or when the clipboard call raises COMException. A source that
        /// BinaryFormatter cannot serialize throws out of this method instead.
        /// </summary>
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
        /// <summary>
        /// A missing format, or a value under Key that is not a byte array, yields false with a
        /// null out value. A type rejected by the binder throws SerializationException to the
        /// caller.
        /// </summary>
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

                var formatter = new BinaryFormatter { Binder = new CopySourceBinder() };

                @object = formatter.Deserialize(ms);
            }

            return @object != null;
        }

        /// <summary>
        /// Binds only the copy sources that the copy commands put on the clipboard; any other type
        /// makes Deserialize throw.
        /// </summary>
        private sealed class CopySourceBinder : SerializationBinder
        {
            private static readonly Type[] Allowed = {
                typeof(LibraryCopySource), typeof(FolderCopySource), typeof(PresetCopySource), typeof(LibrarySource), typeof(Guid)
            };

            public override Type BindToType(String assemblyName, String typeName) {
                // Matches on the full type name only and ignores the assembly name. Every type in
                // the serialized graph passes through here, so a new field type in a copy source
                // must also be added to Allowed.
                return Allowed.FirstOrDefault(t => t.FullName == typeName)
                    ?? throw new SerializationException("Unexpected type on the clipboard: " + typeName);
            }
        }

    }
}
