/*
 * Converts between a device preset byte blob and a flat list of object/method values.
 * Parse(byte[]) copies the blob into a memory stream and reads a fixed header, checks an optional
 * trailing checksum, then walks nested path, object and method records, turning each relative
 * object id into an absolute number from a per-path start object. GetWays reads only the
 * path-count byte. Parse(DriveModule, ...) runs the other way: it writes the same header and,
 * through AddEntityInfo, one record group per path from entities filtered by the preset metadata,
 * then appends a checksum byte. Both directions share the reverse-endian provider, the start
 * objects and the 25-object output spacing, so they must change together.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.GarsanixLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Exported through MEF as IDevicePresetParser; NonShared gives every importer its own
    /// instance.
    /// </summary>
    [Export(typeof(IDevicePresetParser))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DevicePresetParser : IDevicePresetParser
    {
        /// <summary>
        /// Bit in the header flags byte; when set, the blob's last byte is a checksum over all
        /// bytes before it. The writer below always sets it.
        /// </summary>
        public const byte HasChecksum = 1;

        private readonly ReverseEndianProvider _reverseEndian;
        /// <summary>
        /// Spacing between the object ranges of consecutive output paths: the first output starts
        /// at 170, the second at 195, the third at 220.
        /// </summary>
        private readonly int _delta;
        /// <summary>
        /// Object ids in a path record are relative, so absolute number = id + start object; the
        /// input path starts at 10.
        /// </summary>
        private const ushort inputStartObject = 10;
        private const ushort outputStartObject = 170;

        public DevicePresetParser()
        {
            _reverseEndian = new ReverseEndianProvider();
            _delta = 25;
        }

        public DevicePresetData Parse(byte[] presetBlob)
        {
            // Rejected before the try block, so this exception reaches the caller unwrapped.
            if (presetBlob == null || presetBlob.Length <= 1)
            {
                throw new DevicePresetDataNullException();
            }

            var trace = new StringBuilder();

            // Adds a trace line only once 100 or fewer bytes remain unread.
            Action<string, BinaryReader> debugState = (indent, reader) =>
            {
                var bytesToRead = reader.BaseStream.Length - reader.BaseStream.Position;
                if (bytesToRead <= 100)
                {
                    var message = "BytesRemaining";
                    trace.AppendLine(string.Format(message, indent, bytesToRead, reader.BaseStream.Position, reader.BaseStream.Length));
                }
            };
            var garsanixObjectList = new List<GarsanixObjectMethodNumber>();
            try
            {
                trace.AppendLine("Preset Exploder Service starting");
                using (Stream infoStream = new MemoryStream())
                using (var reader = new BinaryReader(infoStream))
                using (var writer = new BinaryWriter(infoStream))
                {
                    // The blob is copied in and the stream rewound, because the reader and writer
                    // share one stream position and reading must start at offset 0.
                    writer.Write(presetBlob);

                    infoStream.Seek(0, SeekOrigin.Begin);

                    // parse header
                    var model = _reverseEndian.Parse(reader.ReadInt16());
                    var version = _reverseEndian.Parse(reader.ReadInt16());
                    // Header layout: bytes 0–1 model, 2–3 version, 4–15 OEM name (12 UTF-8 bytes,
                    // with any zero padding kept in the string), 16 flags, 17 spare; the path
                    // count follows at 18, which is the byte GetWays reads.
                    var oemNameBytes = reader.ReadBytes(12);
                    var oemName = Encoding.UTF8.GetString(oemNameBytes);
                    var flags = reader.ReadByte();
                    var spare = reader.ReadByte();
                    trace.AppendLine(string.Format("Preset Header Info: Model: {0}, Version: {1}, OemName: {2}, Flags: {3}, Spare: {4}", model, version, oemName, flags, spare));

                    // The checksum is read from the array, not the stream, so the reader position
                    // is untouched and the trailing byte is left after the last record.
                    if ((flags & HasChecksum) != 0)
                    {
                        //check the CheckSum
                        var readCheckSum = presetBlob[presetBlob.Length - 1];
                        var checkSumCalculator = new CheckSumCalculator();
                        var checkSum = checkSumCalculator.Parse(presetBlob, 0, presetBlob.Length - 1);
                        trace.AppendLine(string.Format("Checksum: {0}", checkSum));
                        // A mismatch throws here, and the catch below wraps it in
                        // PresetParseException.
                        if (checkSum != readCheckSum)
                        {
                            throw new CheckSumException("Preset Blob checksum mismatch", readCheckSum, checkSum);
                        }
                    }

                    //  parse input and output path count
                    var pathCount = reader.ReadByte();
                    trace.AppendLine(string.Format("Path count: {0}", pathCount));
                    debugState(string.Empty, reader);
                    //start parsing by paths
                    for (var pathIterator = 0; pathIterator < pathCount; pathIterator++)
                    {
                        debugState("\t", reader);

                        var pathNo = reader.ReadByte();
                        var objectsCount = _reverseEndian.Parse(reader.ReadInt16());
                        // A clear top bit marks the input path; the writer emits 0 for the input
                        // and 0x80, 0x81, ... for outputs.
                        bool isInput = (pathNo & 0x80) == 0;

                        // in case of input path start object is  10  
                        // in case of output pathes start object is 170 + (_delta * (output number -1))
                        ushort startObject = 0;
                        // The output start object comes from the loop position, not from pathNo:
                        // with the input at index 0, the path at index 1 starts at 170 and the one
                        // at index 2 at 195 (170 + 1 * 25).
                        if (isInput)
                        {
                            startObject = inputStartObject;
                            trace.AppendLine(string.Format("{0}Input Path no: {1}, Object count: {2}, Start Object: {3}", "\t", pathNo, objectsCount, startObject));
                        }
                        else
                        {
                            //because iteratator is zero relative
                            startObject =  (ushort)(outputStartObject + ((pathIterator-1) * _delta));
                            trace.AppendLine(string.Format("{0}Output Path no: {1}, Object count: {2}, Start Object: {3}", "\t", pathNo, objectsCount, startObject));
                        }

                        //start parsing by object
                        for (var objectIterator = startObject; objectIterator < (objectsCount + startObject); objectIterator++)
                        {
                            debugState("\t\t", reader);

                            // The loop variable only counts records; the object number comes from
                            // this id byte.
                            var parsedObjectId = reader.ReadByte();
                            var methodCount = reader.ReadByte();

                            // Example: id 2 on the second output path gives 2 + 195 = 197.
                            var parsedObjectNo = parsedObjectId + startObject;
                            trace.AppendLine(string.Format("{0}Parsing objects: Id: {1}, Number: {2}, Method Count: {3}","\t\t", parsedObjectId, parsedObjectNo, methodCount));
                            
                            // start parsing by methods
                            for (var methodIterator = 0; methodIterator < methodCount; methodIterator++)
                            {
                                debugState("\t\t\t", reader);

                                // Each method record is a one-byte method number and a two-byte
                                // parameter; for blobs the parameter is the byte length of the
                                // data that follows.
                                var methodNumber = reader.ReadByte();
                                var methodParameter = reader.ReadInt16();
                                var methodValue = _reverseEndian.Parse(methodParameter);
                                trace.AppendLine(string.Format("{0}Parsing method: Mindex:{1}, Param: {2}", "\t\t\t", methodNumber, methodValue));
                                // see specification p.45
                                // jedyne parametry zapisywane ze zdalnego mozliwego do wyparsowania to params z mindex's printowanymi binary
                                var isBlob = false;
                                // A set top bit marks a blob and is cleared, so the stored method
                                // number is 0–127; the writer sets this bit for data type 0x3F.
                                if ((methodNumber & 0x80) != 0)
                                {
                                    methodNumber &= 0x7F;
                                    isBlob = true;

                                    trace.AppendLine(string.Format("{0}Clearing Mindex MSB: Mindex:{1}", "\t\t\t", methodNumber));
                                }
                                // Methods 0 and 2 are also read as blobs on objects 172, 197, 222,
                                // ... (172 + 25k) even without the flag bit; the > 170 check
                                // leaves out lower numbers such as 147.
                                if ((methodNumber == 0x02 || methodNumber == 0x00)
                                    && ((parsedObjectNo - 172) % 25 == 0)
                                    && parsedObjectNo > outputStartObject)
                                {
                                    isBlob = true;
                                }

                                var byteValue = new byte[0];
                                if (isBlob)
                                {
                                    // ReadBytes returns fewer bytes at the end of the stream
                                    // instead of throwing, hence the explicit length check.
                                    byteValue = reader.ReadBytes(methodValue);
                                    if (byteValue.Length != methodValue)
                                    {
                                        throw new EndOfStreamException(
                                            $"Blob at garsanix {parsedObjectNo}.{methodNumber} declares {methodValue} bytes but only {byteValue.Length} remain");
                                    }
                                }

                                // Value holds the byte array for blobs and the parsed short
                                // otherwise.
                                garsanixObjectList.Add(new GarsanixObjectMethodNumber
                                {
                                    MethodNumber = methodNumber,
                                    ObjectNumber = (uint)parsedObjectNo,
                                    Value = isBlob ? byteValue : methodValue
                                });
                            }
                        }
                    }

                    writer.Flush();

                    // OutputCount is the path count minus the single input path, e.g. 3 paths give
                    // 2 outputs.
                    var result = new DevicePresetData
                    {
                        Items =  garsanixObjectList,
                        OutputCount =  pathCount - 1, //whe deduct input stream
                        Flags = flags,
                        Spare = spare,
                        OemName = oemName
                    };

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Every exception raised inside the try, including checksum and end-of-stream
                // errors, is rethrown with the trace gathered so far and the original as the inner
                // exception.
                throw new PresetParseException(string.Format("Exception parsing preset data. [presetData: {0}, Trace: {1}", presetBlob, trace), ex);
            }
        }

        /// <summary>
        /// Returns the output count (the path-count byte at offset 18 minus one) without parsing,
        /// or -1 for a null or one-byte blob.
        /// </summary>
        public int GetWays(byte[] presetBlob)
        {
            if (presetBlob == null || presetBlob.Length <= 1)
            {
                return -1;              
            }
            return presetBlob[18] - 1;
        }

        /// <summary>
        /// Builds a blob that Parse(byte[]) can read: header, input path, one path per output, then
        /// a checksum byte.
        /// </summary>
        public byte[] Parse(DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo)
        {
            byte[] result;
            using (Stream infoStream = new MemoryStream())
            using (var writer = new BinaryWriter(infoStream))
            {
                // Add model id
                writer.Write(_reverseEndian.Parse((short)deviceInfo.ModelNo));

                // Add firmware version
                writer.Write(_reverseEndian.Parse((short)deviceInfo.FirmwareVersion));

                // Add old oem name 
                var oldOemNameBytes = Encoding.UTF8.GetBytes(deviceInfo.OemModelName);
                // Array.Resize truncates longer names and zero-pads shorter ones to fill the
                // 12-byte field.
                Array.Resize(ref oldOemNameBytes, 12);
                writer.Write(oldOemNameBytes);

                // Add parsed information
                writer.Write((byte)1);  // out 8A
                writer.Write((byte)0);  // out 22

                // One path per output plus one for the input.
                var pathCount = (byte)(driveModule.Outputs.Count() + 1);
                writer.Write(pathCount);

                //Add spare byte
                byte spare = 0;
                // This zero sits where Parse reads the first path number; its clear top bit marks
                // the input path, so no separate number is written for it.
                writer.Write(spare);

                var inputEntities = GetInputEntitiesByObjectNumber((IInputDspModel)driveModule.Input, presetMetadata);
                // Input object ids are written relative to 10.
                AddEntityInfo(inputEntities, writer, inputStartObject);

                byte k = 0;//index
                ushort offset = outputStartObject;
                foreach (var output in driveModule.Outputs)
                {
                    // Because k is incremented after the OR, outputs are numbered 0x80, 0x81,
                    // 0x82, ...
                    k |= 0x80;


                    writer.Write(k);

                    var outputEntities = GetEntitiesByObjectNumber(output, presetMetadata);

                    // Channel 2 gives 170 + 25 = 195. Parse derives the start from the path
                    // position instead, so the two agree when outputs are listed in channel order
                    // starting at 1.
                    offset = (ushort)(outputStartObject + (output.ChannelNo - 1) * _delta);
                    AddEntityInfo(outputEntities, writer, offset);

                    k++;
                }

                infoStream.Seek(0, SeekOrigin.Begin);

                byte[] b;
                // Reads back every byte written so far from the rewound stream.
                using (var reader = new BinaryReader(infoStream))
                {
                    // Zeby nie zrobic bledu przy molestowaniu streama wole sobie odczytac wszystkie bajty
                    b = reader.ReadBytes((int)infoStream.Length);
                }

                writer.Flush();

                // The checksum covers all preceding bytes and becomes the last byte, matching the
                // check in Parse over Length - 1 bytes.
                var crcCalc = new CheckSumCalculator();
                var crc = crcCalc.Parse(b);
                result = new byte[b.Length + 1];

                Array.Copy(b, result, b.Length);

                var chksum = crc;

                result[b.Length] = chksum;
            }

            return result;
        }

        /// <summary>
        /// Writes one path body: a reverse-endian object count, then per object a relative id byte,
        /// a method count byte and its method records.
        /// </summary>
        private void AddEntityInfo(IEnumerable<EntityBase> garsanixByObjectNumber, BinaryWriter bw, ushort objectOffest)
        {
            // The distinct count equals the number of groups written below.
            var numberObjects = garsanixByObjectNumber.Select(i => i.ObjectNumber).Distinct().Count();

            bw.Write(_reverseEndian.Parse((short)numberObjects));
            var gr = garsanixByObjectNumber.GroupBy(i => i.ObjectNumber);
            foreach (var g in gr)
            {
                // Example: object 197 with offset 195 gives id 2; the byte cast keeps only the low
                // 8 bits.
                var returnedId = g.Key - objectOffest;
                bw.Write((byte)returnedId); // id
                bw.Write((byte)g.Count());
                foreach (var i in g)
                {
                    // Data type 0x3F is written as a blob: method number with the top bit set,
                    // reverse-endian length, then the bytes.
                    if (i.MethodDataType == 0x3F)
                    {
                        var methodNumber = (byte)i.MethodNumber;
                        methodNumber |= 0x80;
                        bw.Write(methodNumber);
                        // A null or empty value becomes a single zero byte, so the written length
                        // is at least 1.
                        var garsanixBinaryValue = (i.GarsanixBinaryValue == null || i.GarsanixBinaryValue.Length == 0) ? new byte[1] : i.GarsanixBinaryValue;
                        bw.Write(_reverseEndian.Parse((short)garsanixBinaryValue.Length));
                        bw.Write(garsanixBinaryValue);
                    }
                    else
                    {
                        // Scalar record: method number followed by the reverse-endian parameter.
                        bw.Write((byte)i.MethodNumber);
                        var paramater = _reverseEndian.Parse(i.GarsanixScalarValue);
                        bw.Write(paramater);
                    }
                }
            }

        }

        /// <summary>
        /// Collects the input's Values and each EQ set's Values, keeping only entries whose method
        /// and object number pair appears in PresetMembers.
        /// </summary>
        private IEnumerable<EntityBase> GetInputEntitiesByObjectNumber(IInputDspModel driveModuleInput, DevicePresetParseMetadata presetMetadata)
        {
            var allInputElements = new List<EntityBase>();
            allInputElements.AddRange(driveModuleInput.Values.Where(i => presetMetadata.PresetMembers
                .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));


            foreach (var set in driveModuleInput.EqCurveParameters)
            {
                allInputElements.AddRange(set.Values.Where(i => presetMetadata.PresetMembers
                    .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));
            }
            return allInputElements;
        }

        /// <summary>
        /// Same filter over bridge configuration (skipped when its Values is null), limiter, path
        /// values and EQ sets. GroupBy in AddEntityInfo keeps first-appearance order, so this order
        /// decides the object order in the blob.
        /// </summary>
        private IEnumerable<EntityBase> GetEntitiesByObjectNumber(IOutputDspModel currentPath, DevicePresetParseMetadata presetMetadata)
        {
            var typeValues = new List<EntityBase>();
            if (currentPath.BridgeConfiguration.Values != null)
            {
                typeValues.AddRange(currentPath.BridgeConfiguration.Values.Where(i => presetMetadata.PresetMembers
                    .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));
            }
            typeValues.AddRange(currentPath.LimiterValues.Where(i => presetMetadata.PresetMembers
                .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));
            typeValues.AddRange(currentPath.Values.Where(i => presetMetadata.PresetMembers
                .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));
            foreach (var set in currentPath.EqCurveParameters)
            {
                typeValues.AddRange(set.Values.Where(i => presetMetadata.PresetMembers
                    .Any(x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber)));
            }
            return typeValues;
        }
    }
}
