/*
 * Builds a GOF JSON document for one device from a set of entities. The device comes from the
 * first entity, the fill-preset export runs on it, and a single Device entry is filled with its
 * interface number, handle, model and name. Each entity then becomes one Objectmethod: data type
 * 63 as a hex blob, and any other type as one integer. The result is serialized as indented JSON,
 * and Objectmethod's JSON settings leave null fields out.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.IO.File.Providers
{
    [Export(typeof(IGofFileGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GofFileGenerator : IGofFileGenerator
    {
        private const uint OctetStreamDataType = 63u;

        private readonly ExportFactory<FillPresetEntitiesProvider> _fillPresetEntitiesProvider;

        [ImportingConstructor]
        public GofFileGenerator(
            ExportFactory<FillPresetEntitiesProvider> fillPresetEntitiesProvider)
        {
            _fillPresetEntitiesProvider = fillPresetEntitiesProvider;
        }

        /// <summary>
        /// IGofFileGenerator's form: the file is stamped as created by the signed-in account.
        /// </summary>
        public string Create(IEnumerable<EntityBase> entities) => Create(entities, Security.CurrentUserSecuityPrincipal.AccountName);

        public string Create(IEnumerable<EntityBase> entities, string createdBy)
        {
            // First() throws on an empty sequence. Only the first entity's Device is read, so the
            // other entities' devices are never looked at.
            var _device = (IDevice)entities.First().Device;

            using (var export = _fillPresetEntitiesProvider.CreateExport())
            {
                try
                {
                    export.Value.Execute(_device);
                }
                catch (Exception ex)
                {

                    // Any failure while filling presets is rethrown as InvalidOperationException,
                    // with the original as the inner exception, and no JSON is produced.
                    throw new InvalidOperationException("Failed to load preset during GOF file generation.", ex);
                }
                
            }


            // Date uses a fixed yyyy-MM-dd pattern, while Time and Timestamp use the current
            // culture's long time format. The device name falls back from a null, empty or
            // whitespace layout name to DeviceInfo.DeviceName.
            var gof = new GofFile()
            {
                Created = new Created()
                {
                    By = createdBy,
                    Date = DateTime.Now.ToString("yyyy-MM-dd"),
                    Time = DateTime.Now.ToLongTimeString(),
                    Timestamp = DateTime.Now.ToLongTimeString()
                },
                FormatVersion = 1,

                Devices = new List<Device>
                                {
                                    new Device
                                    {
                                                InterfaceNumber = _device.DeviceInfo.InterfaceNo,
                                                DeviceHandle = _device.DeviceInfo.DeviceHandle,
                                        Model = new Model { ModelId = _device.DeviceInfo.ModelNo },
                                        Name = string.IsNullOrWhiteSpace(_device.Layout.DeviceName.Value) 
                                            ? _device.DeviceInfo.DeviceName 
                                            : _device.Layout.DeviceName.Value,
                                        ObjectMethods = new List<Objectmethod>()
                                    }
                                }
            };

            // The loop fills the ObjectMethods list of the single Device created above.
            var device = gof.Devices[0];

            foreach (var item in entities)
            {
                if (item.MethodDataType == OctetStreamDataType)
                {
                    // BlobLength is the byte count and ValueHex is the bytes as uppercase hex
                    // pairs split by spaces. For example, bytes 0x0A, 0xFF give "0A-FF", then "0A
                    // FF". A null value gives 0 and an empty string.
                    device.ObjectMethods.Add(new Objectmethod()
                    {
                        Method = item.MethodNumber,
                        Layer = item.LayerNumber,
                        Object = item.ObjectNumber,
                        BlobLength = item.GarsanixBinaryValue?.Length ?? 0,
                        ValueHex = BitConverter.ToString(item.GarsanixBinaryValue ?? Array.Empty<byte>()).Replace("-", " ")
                    });
                    // Skips the scalar entry, so a blob entity yields exactly one Objectmethod.
                    continue;
                }
                // Every other data type is written as one integer in ValueGarsanix.
                device.ObjectMethods.Add(new Objectmethod()
                {
                    Method = item.MethodNumber,
                    Layer = item.LayerNumber,
                    Object = item.ObjectNumber,
                    ValueGarsanix = item.GarsanixScalarValue
                }); ;
            }


            return JsonConvert.SerializeObject(gof, Formatting.Indented);
        }
    }
}
