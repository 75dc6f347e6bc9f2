/*
 * Moves EQ clipboard objects to and from the system clipboard as XML, under a clipboard format
 * named after each object's concrete type. TrySet first turns the EQ parameter groups into a byte
 * array stored on the object. It then XML-serializes the whole object, so the bytes travel inside
 * the XML. TryGet does the reverse: it finds a known format on the clipboard, deserializes the XML
 * with that format's typed helper, then rebuilds the parameter groups from the stored bytes. Each
 * call creates and disposes its own serializer export, and errors inside the copy and decode steps
 * become a false result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using Daltetia.Data;
using Daltetia.Xml;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class EqClipboardProvider
    {
        #region Constructors

        [ImportingConstructor]
        public EqClipboardProvider(ExportFactory<IGroupedEntitiesSerializerProvider> serializerFactory)
        {
            _serializer = serializerFactory;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Lets each registered format carry a typed deserializer behind one signature that yields
        /// the common base type.
        /// </summary>
        private delegate bool TryDeserializeDelegate(string xml, out EqClipboardDataTransferObjectBase result);

        /// <summary>
        /// Pairs a registered clipboard format with the deserializer for its concrete type.
        /// </summary>
        private class FormatInfo
        {
            public DataFormat Format { get; }

            public TryDeserializeDelegate TryDeserialize { get; }

            public FormatInfo(DataFormat format, TryDeserializeDelegate tryDeserialize)
            {
                Format = format;
                TryDeserialize = tryDeserialize;
            }
        }

        #endregion

        #region Statics

        /// <summary>
        /// Registers exactly two types, each under its full type name. TrySet with any other
        /// concrete type fails its lookup with a KeyNotFoundException, which is caught and turned
        /// into false.
        /// </summary>
        static EqClipboardProvider()
        {
            _formats = new ReadOnlyDictionary<Type, FormatInfo>(
                new Dictionary<Type, FormatInfo>()
                {
                    {typeof(InputEqClipboardData),
                            new FormatInfo( DataFormats.GetDataFormat(typeof(InputEqClipboardData).FullName),
                                            DeserializeInput) },

                    {typeof(OutputEqClipboardData),
                            new FormatInfo( DataFormats.GetDataFormat(typeof(OutputEqClipboardData).FullName),
                                            DeserializeOutput) }
                });

        }

        /// <summary>
        /// Deserializes as the concrete type, then widens it to the base type; on failure the out
        /// value is null.
        /// </summary>
        private static bool DeserializeInput(string xml, out EqClipboardDataTransferObjectBase result)
        {
           var outcome = XmlString.TryDeserialize(xml, out InputEqClipboardData x);
           result = outcome ? x : null;
           return outcome;
        }

        private static bool DeserializeOutput(string xml, out EqClipboardDataTransferObjectBase result)
        {
            var outcome = XmlString.TryDeserialize(xml, out OutputEqClipboardData x);
            result = outcome ? x : null;
            return outcome;
        }

        /// <summary>
        /// Filled once by the static constructor and read-only afterwards; TrySet looks formats up
        /// in it and TryGet walks it.
        /// </summary>
        private static readonly ReadOnlyDictionary<Type, FormatInfo> _formats;

        #endregion

        #region Publics

        public bool TrySet(EqClipboardDataTransferObjectBase data)
        {
            try
            {
                using (var provider = _serializer.CreateExport())
                {
                    // Must run before data.Serialize, so that the XML written below already
                    // carries the serialized parameter bytes.
                    data.EqParamsClipboardData = provider.Value.Serialize(data.EqParameters).ToArray();

                    var xml = data.Serialize();

                    var clipboardEntry = new DataObject(_formats[data.GetType()].Format.Name, xml);
                    // Passing true asks WPF to keep the data on the clipboard after the
                    // application exits.
                    Clipboard.SetDataObject(clipboardEntry, true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryGet(out EqClipboardDataTransferObjectBase copiedObject)
        {
            foreach (var item in _formats)
            {
                // The first registered format found on the clipboard decides the outcome; if its
                // data fails to decode, the remaining formats are not tried.
                if (Clipboard.ContainsData(item.Value.Format.Name))
                {
                    var data = Clipboard.GetDataObject();

                    if (data == null)
                    {
                        copiedObject = null;
                        return false;
                    }

                    try
                    {
                        var xml = (string)data.GetData(item.Value.Format.Name);

                        if (item.Value.TryDeserialize(xml, out copiedObject))
                        {
                            // If the XML carried no parameter bytes, the MemoryStream constructor
                            // throws, and the catch below turns that into false with a null
                            // result.
                            using (var buffer = new MemoryStream(copiedObject.EqParamsClipboardData))
                            using (var provider = _serializer.CreateExport())
                            {
                                copiedObject.EqParameters = provider.Value.Deserialize(buffer);
                            }

                            return true;
                        }

                        copiedObject = null;
                        // A matching format whose XML fails to deserialise returns false,
                        // with a null result.
                        return false;
                    }
                    catch (Exception)
                    {
                        copiedObject = null;
                        return false;
                    }
                }
            }

            copiedObject = null;
            return false;
        }

        #endregion

        #region Fields            
              
        /// <summary>
        /// Factory for the grouped-entity serializer; each use creates a short-lived export that is
        /// disposed at once.
        /// </summary>
        private readonly ExportFactory<IGroupedEntitiesSerializerProvider> _serializer;

        #endregion

    }
}
