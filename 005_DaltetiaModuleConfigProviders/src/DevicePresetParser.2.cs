/*
 * Reads and writes the binary preset format. A header holds the model, version, a 12-byte OEM
 * name, a flags byte and a spare byte, followed by a path count at offset 18. Each path has an
 * info byte and a big-endian object count; a clear bit 7 in the info byte marks the input path and
 * a set bit 7 marks an output path. Each object entry holds an id byte, a method count and the
 * method records. An optional trailing checksum byte is verified when flag bit 0 is set. Object
 * ids are stored relative to a per-path start object, 10 for the input path and 170 plus 25 per
 * output channel. Parse(byte[]) and the DriveModule overload both use the same offset and length
 * rules.
 */
namespace Daltetia.ModuleConfig.Providers {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Daltetia.Data;
    using Daltetia.Host.Infrastructure;
    using Daltetia.IO;
    using Daltetia.GarsanixLib;
    using static System.Double;

    [Export( typeof( IDevicePresetParser ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    public class DevicePresetParser : IDevicePresetParser {
        /// <summary>
        /// Bit 0 of the header flags byte. When it is set, the last byte of the blob is a checksum
        /// over every byte before it.
        /// </summary>
        public const byte HasChecksum = 0x1; //  Checksum bit mask
        private readonly ReverseEndianProvider _reverseEndian;
        /// <summary>
        /// Spacing of object numbers between consecutive output paths. It also sets the pattern of
        /// blob-carrying objects 172, 197, 222, and so on.
        /// </summary>
        private readonly int _delta;
        private const ushort INPUT_START_OBJECT = 10;
        private const ushort OUTPUT_START_OBJECT = 170;

        public DevicePresetParser() {
            _reverseEndian = new ReverseEndianProvider();
            _delta = 25;
        }

        public DevicePresetData Parse( byte[] presetBlob ) {
            // Null or single-byte input throws before the try block, so this exception reaches
            // callers without being wrapped in PresetParseException.
            if( presetBlob == null || presetBlob.Length <= 1 ) {
                throw new DevicePresetDataNullException();
            }
            var trace = new StringBuilder();
            // Records the reader position in the trace only near the end of the stream, when 100
            // bytes or fewer remain, so that long blobs do not flood the trace.
            Action<string, BinaryReader> printBytesRemaining = ( indent, reader ) => {
                var bytesRemaining = reader.BaseStream.Length - reader.BaseStream.Position;

                if( bytesRemaining > 100 ) {
                    return;
                }
                const string BytesRemaining = "BytesRemaining";

                trace.AppendLine( string.Format( BytesRemaining,
                                                 indent,
                                                 bytesRemaining,
                                                 reader.BaseStream.Position,
                                                 reader.BaseStream.Length ) );
            };

            var items = new List<GarsanixObjectMethodNumber>();
            var numPaths = 0;
            string oemName;
            byte flags, spare;
            try {
                trace.AppendLine( "Preset Exploder Service starting" );
                // The blob is copied into a MemoryStream and rewound to position 0. The reader
                // therefore starts at the header's first byte.
                using( Stream inputStream = new MemoryStream() ) {
                    using( var reader = new BinaryReader( inputStream ) ) {
                        using( var writer = new BinaryWriter( inputStream ) ) {
                            writer.Write( presetBlob );
                            inputStream.Seek( 0, SeekOrigin.Begin );

                            // Model and version are 16-bit values with their byte order swapped by
                            // _reverseEndian. Together with the 12-byte OEM name and the flags and
                            // spare bytes, the header takes 18 bytes.
                            var model = _reverseEndian.Parse( reader.ReadInt16() );
                            var version = _reverseEndian.Parse( reader.ReadInt16() );
                            var oemNameData = reader.ReadBytes( 12 );
                            oemName = Encoding.UTF8.GetString( oemNameData );
                            flags = reader.ReadByte();
                            spare = reader.ReadByte();

                            trace.AppendLine( string.Format( "Preset Header Info: Model: {0}, Version: {1}, OemName: {2}, Flags: {3}, Spare: {4}",
                                                             model,
                                                             version,
                                                             oemName,
                                                             flags,
                                                             spare ) );

                            //  Added 2015.04.29 - Check if checksum enabled, and if
                            //  so, extract at checksum and stuff into our
                            //  new checksum calculator.

                            if( ( flags & HasChecksum ) != 0 ) {
                                // The checksum is taken from the last byte of the original array
                                // and computed over bytes 0 to Length - 2. The path count is read
                                // only after this check, so a mismatch stops parsing before any
                                // path is read. The resulting CheckSumException is wrapped by the
                                // catch below.
                                var checksum = presetBlob[presetBlob.Length - 1];
                                var calc = new CheckSumCalculator();
                                var calcedChecksum = calc.Parse( presetBlob, 0, presetBlob.Length - 1 );
                                trace.AppendLine( string.Format( "Checksum: {0}", calcedChecksum ) );

                                if( calcedChecksum != checksum ) {
                                    throw new CheckSumException( "Preset Blob checksum mismatch", checksum, calcedChecksum );
                                }
                            }
                            //  End checksum code

                            numPaths = reader.ReadByte();
                            trace.AppendLine( string.Format( "Path count: {0}", numPaths ) );
                            printBytesRemaining( string.Empty, reader );

                            // Path 0 is normally the input path. The output path formula below
                            // uses path - 1, so path 1 starts at object 170 and path 2 at object
                            // 195.
                            for( var path = 0; path < numPaths; ++path ) {
                                printBytesRemaining( "\t", reader );

                                // The info byte decides the path kind. The object count that
                                // follows is a swapped-order 16-bit value.
                                var pathInfo = reader.ReadByte();
                                var objectCount = _reverseEndian.Parse( reader.ReadInt16() );

                                switch( ( pathInfo & 0x80 ) == 0x0 ) {
                                    case true:
                                        var startObject = INPUT_START_OBJECT;
                                        trace.AppendLine( string.Format( "{0}Input Path no: {1}, Object count: {2}, Start Object: {3}",
                                                                         "\t",
                                                                         pathInfo,
                                                                         objectCount,
                                                                         startObject ) );
                                        // The loop only counts objectCount entries. Each entry's
                                        // object number comes from the id byte read inside it, not
                                        // from the loop variable.
                                        for( var offset = startObject; offset < objectCount + startObject; ++offset ) {
                                            printBytesRemaining( "\t\t", reader );

                                            var objId = reader.ReadByte();
                                            var methodCount = reader.ReadByte();

                                            // Input object ids are relative to 10, so id 3 becomes
                                            // object 13.
                                            var objectNumber = objId + startObject;

                                            trace.AppendLine( string.Format( "{0}Parsing objects: Id: {1}, Number: {2}, Method Count: {3}", "\t\t", objId, objectNumber, methodCount ) );

                                            for( var method = 0; method < methodCount; ++method ) {
                                                printBytesRemaining( "\t\t\t", reader );

                                                // Every method record has an index byte followed by
                                                // a 16-bit parameter. The parameter is either the
                                                // scalar value or the byte length of the data that
                                                // follows.
                                                var methodIndex = reader.ReadByte();
                                                var parameter = reader.ReadInt16();
                                                var parameterRevered = _reverseEndian.Parse( parameter );

                                                //  Use parameter as length if required
                                                trace.AppendLine( string.Format( "{0}Parsing method: Mindex:{1}, Param: {2}", "\t\t\t", methodIndex, parameterRevered ) );

                                                var hasLength = false;
                                                // A set bit 7 on the method index means a
                                                // length-prefixed byte block follows. The bit is
                                                // cleared so that, for example, 0x83 is stored as
                                                // method 3.
                                                if( ( methodIndex & 0x80 ) != 0 ) {
                                                    methodIndex &= 127;
                                                    hasLength = true;
                                                    trace.AppendLine( string.Format( "{0}Clearing Mindex MSB: Mindex:{1}", "\t\t\t", methodIndex ) );
                                                }
                                                // Methods 0 and 2 on objects 172, 197, 222, and so
                                                // on, always carry a byte block even without bit 7.
                                                // For object 197, (197 - 172) % 25 is 0 and 197 is
                                                // above 170, so the parameter is read as a length.
                                                if( ( methodIndex == 2 || methodIndex == 0 ) && ( objectNumber - 172 ) % _delta == 0 && ( objectNumber > 170 ) ) {
                                                    hasLength = true;
                                                }

                                                // BinaryReader.ReadBytes returns fewer bytes when
                                                // the stream ends early, so a truncated blob gives a
                                                // shorter array instead of throwing here.
                                                var value = new byte[0];
                                                if( hasLength ) {
                                                    value = reader.ReadBytes( parameterRevered );
                                                }

                                                // Value is a byte array when a block was read, and
                                                // otherwise the boxed swapped short.
                                                // DevicePresetFactory relies on exactly these two
                                                // types.
                                                items.Add( new GarsanixObjectMethodNumber {
                                                                                           MethodNumber = methodIndex,
                                                                                           ObjectNumber = (uint) objectNumber,
                                                                                           Value = hasLength ? value : ( object ) parameterRevered
                                                                                       } );
                                            }
                                        }

                                        break;
                                    default:
                                        // Output start objects depend on the path's position in
                                        // the blob: path 1 gives 170, and path 3 gives 170 + 2 *
                                        // 25 = 220.
                                        var start = (ushort) ( OUTPUT_START_OBJECT + ( path - 1 ) * _delta );
                                        trace.AppendLine( string.Format( "{0}Output Path no: {1}, Object count: {2}, Start Object: {3}",
                                                                         "\t",
                                                                         pathInfo,
                                                                         objectCount,
                                                                         start ) );
                                        for( var offset = start; offset < objectCount + start; ++offset ) {
                                            printBytesRemaining( "\t\t", reader );

                                            var objId = reader.ReadByte();
                                            var methodCount = reader.ReadByte();

                                            var objectNumber = objId + start;

                                            trace.AppendLine( string.Format( "{0}Parsing objects: Id: {1}, Number: {2}, Method Count: {3}",
                                                                             "\t\t",
                                                                             objId,
                                                                             objectNumber,
                                                                             methodCount ) );

                                            for( var method = 0; method < methodCount; ++method ) {
                                                printBytesRemaining( "\t\t\t", reader );

                                                var methodIndex = reader.ReadByte();
                                                var parameter = reader.ReadInt16();
                                                var parameterReversed = _reverseEndian.Parse( parameter );

                                                //  Use parameter as length if required
                                                trace.AppendLine( string.Format( "{0}Parsing method: Mindex:{1}, Param: {2}",
                                                                                 "\t\t\t",
                                                                                 methodIndex,
                                                                                 parameterReversed ) );

                                                var hasLength = false;
                                                if( ( methodIndex & 0x80 ) != 0 ) {
                                                    methodIndex &= 127;
                                                    hasLength = true;
                                                    trace.AppendLine( string.Format( "{0}Clearing Mindex MSB: Mindex:{1}", "\t\t\t", methodIndex ) );
                                                }
                                                // Same blob rule as for the input path. It applies
                                                // here in practice, because only output objects can
                                                // exceed 170.
                                                if( ( methodIndex == 2 || methodIndex == 0 ) && ( objectNumber - 172 ) % _delta == 0 && ( objectNumber > 170 ) ) {
                                                    hasLength = true;
                                                }
                                                var value = new byte[0];
                                                if( hasLength ) {
                                                    value = reader.ReadBytes( parameterReversed );
                                                }

                                                items.Add( new GarsanixObjectMethodNumber {
                                                                                           MethodNumber = methodIndex,
                                                                                           ObjectNumber = (uint) objectNumber,
                                                                                           Value = hasLength ? value : ( object ) parameterReversed
                                                                                       } );
                                            }
                                        }

                                        break;
                                }
                            }
                            writer.Flush();
                        }
                    }
                }
                // OutputCount excludes the one input path, so a blob with 3 paths reports 2
                // outputs.
                var result = new DevicePresetData {
                                                      Items = items,
                                                      OutputCount = numPaths - 1,
                                                      Flags = flags,
                                                      Spare = spare,
                                                      OemName = oemName
                                                  };

                return result;
            } catch( Exception exc ) {
                // Any failure during header, checksum or path reading, including a checksum
                // mismatch, is rethrown as PresetParseException carrying the accumulated trace.
                throw new PresetParseException( string.Format( "Exception parsing preset data. [presetData: {0}, Trace: {1}", presetBlob, trace ), exc );
            }
        }

        public int GetWays( byte[] presetBlob ) {
            if( presetBlob == null || presetBlob.Length <= 1 ) {
                return -1;
            }

            // Offset 18 is the path count, after 2 + 2 + 12 + 1 + 1 header bytes. Subtracting 1
            // removes the input path; -1 means the blob was null or too short.
            return presetBlob[18] - 1;
        }

        /// <summary>
        /// Writes the header, then the input path, then one path per output. The checksum is
        /// appended last, so the result carries the HasChecksum flag and round-trips through
        /// Parse(byte[]).
        /// </summary>
        public byte[] Parse( DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo ) {
            byte[] toReturn;
            using( Stream serStream = new MemoryStream() ) {
                using( var bw = new BinaryWriter( serStream ) ) {
                    bw.Write( _reverseEndian.Parse( (short) deviceInfo.ModelNo ) ); //dev is int16
                    bw.Write( _reverseEndian.Parse( (short) deviceInfo.FirmwareVersion ) ); //dev is int16
                    var oemName = Encoding.UTF8.GetBytes( deviceInfo.OemModelName );
                    // Array.Resize pads a shorter UTF-8 name with zero bytes and cuts a longer one
                    // to 12 bytes, which keeps the header at 18 bytes.
                    Array.Resize( ref oemName, 12 );
                    bw.Write( oemName );
                    // Flags value 0x01 sets HasChecksum, matching the checksum byte appended at
                    // the end.
                    bw.Write( (byte) 0x01 );
                    bw.Write( (byte) 0 ); //useless byte
                    // Path count is the number of outputs plus one for the input path, which
                    // Parse(byte[]) later reverses as OutputCount.
                    bw.Write( (byte) ( driveModule.Outputs.Count() + 1 ) );
                    byte tstSwitch = 0;
                    // This byte sits where the parser reads the input path's info byte. A value of
                    // 0 leaves bit 7 clear, so the path is read back as the input path.
                    bw.Write( tstSwitch ); //TST Amp switcher since firmware 1.5.0
                    var entitiesByObjectNumber = GetInputEntitiesByObjectNumber( driveModule.Input, presetMetadata );
                    AddEntityInfo( entitiesByObjectNumber, bw, INPUT_START_OBJECT );

                    byte outputPath = 0;
                    var objectOffset = OUTPUT_START_OBJECT;
                    foreach( var currentPath in driveModule.Outputs ) {
                        // Output info bytes carry bit 7 plus a running index: the first output
                        // writes 0x80, then the value becomes 0x81, and the next iteration writes
                        // 0x81.
                        outputPath |= 0x80;
                        bw.Write( outputPath );

                        var outputEntitiesByObjectNumber = GetEntitiesByObjectNumber( currentPath, presetMetadata );

                        // The writer offsets outputs by channel number, (ChannelNo - 1) * 25,
                        // while Parse(byte[]) offsets them by path position. Channel 2 here uses
                        // 195.
                        objectOffset = (ushort) ( OUTPUT_START_OBJECT + ( currentPath.ChannelNo - 1 ) * _delta );
                        AddEntityInfo( outputEntitiesByObjectNumber, bw, objectOffset );
                        ++outputPath;
                    }
                    // The stream is rewound and read back in full, so the checksum covers every
                    // byte written so far. The checksum byte is then appended to a copy one byte
                    // longer.
                    serStream.Seek( 0, SeekOrigin.Begin );
                    using( var reader = new BinaryReader( serStream ) ) {
                        byte[] serializedPreset = reader.ReadBytes( (int) serStream.Length );
                        bw.Flush();
                        var calc = new CheckSumCalculator();
                        var checkSum = calc.Parse( serializedPreset );
                        toReturn = new byte[serializedPreset.Length + 1];
                        Array.Copy( serializedPreset, toReturn, serializedPreset.Length );
                        toReturn[serializedPreset.Length] = checkSum;
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Writes one path body: a swapped 16-bit count of distinct object numbers, then for each
        /// object its relative id byte, its entity count and one method record per entity.
        /// </summary>
        private void AddEntityInfo( IEnumerable<EntityBase> garsanixByObjectNumber, BinaryWriter bw, ushort objectOffest ) {
            var havingOffset = garsanixByObjectNumber.Select( i => i.ObjectNumber ).Distinct().Count();
            bw.Write( _reverseEndian.Parse( (short) havingOffset ) );

            var grouped = garsanixByObjectNumber.GroupBy( i => i.ObjectNumber );
            foreach( var group in grouped ) {
                // Ids are stored as one byte relative to the path offset; object 197 on offset 195
                // is written as 2. Differences outside 0 to 255 wrap when cast.
                var objectNumber = group.Key - objectOffest;
                bw.Write( (byte) objectNumber );
                bw.Write( (byte) group.Count() );

                foreach( var item in group ) {
                    // Type 63 entities are written as blob records. The method byte gets bit 7 and
                    // is followed by a length and the bytes, so method 3 with 4 bytes becomes
                    // 0x83, 4, then the data.
                    if( item.MethodDataType == 63 ) {
                        byte method = (byte) item.MethodNumber;
                        method |= 128;
                        bw.Write( method );
                        if( item.GarsanixBinaryValue != null && item.GarsanixBinaryValue.Length > 0 ) {
                            // A null or empty binary value is written as length 1 followed by a
                            // single zero byte, so a block is never empty.
                            bw.Write( _reverseEndian.Parse( item.GarsanixBinaryValue.Length == 0 ? (short) 1 : ( short ) item.GarsanixBinaryValue.Length ) );
                        } else {
                            bw.Write( _reverseEndian.Parse( (short) 1 ) );
                        }
                        var value = item.GarsanixBinaryValue != null && item.GarsanixBinaryValue.Length > 0 ? item.GarsanixBinaryValue : new byte[1] { 0 };
                        bw.Write( value );
                        continue;
                    }
                    // Every other entity is written as its plain method byte followed by its
                    // 16-bit scalar value with the byte order swapped.
                    bw.Write( (byte) item.MethodNumber );
                    var value1 = _reverseEndian.Parse( item.GarsanixScalarValue );
                    bw.Write( value1 );
                }
            }
        }

        /// <summary>
        /// Keeps only input values and EQ curve values whose method/object pair appears in the
        /// preset members. Plain values come before EQ values, and this order sets the object order
        /// written.
        /// </summary>
        private IEnumerable<EntityBase> GetInputEntitiesByObjectNumber( IInputDspModel driveModuleInput, DevicePresetParseMetadata presetMetadata ) {
            var items = new List<EntityBase>();
            items.AddRange( driveModuleInput.Values.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) );
            items.AddRange( driveModuleInput.EqCurveParameters.SelectMany( c => c.Values.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) ) );
            return items;
        }

        /// <summary>
        /// The output selection is made in a fixed order: bridge configuration when its values are
        /// not null, then limiter, plain values and EQ curve values. Each is filtered by the preset
        /// member pairs.
        /// </summary>
        private IEnumerable<EntityBase> GetEntitiesByObjectNumber( IOutputDspModel currentPath, DevicePresetParseMetadata presetMetadata ) {
            var items = new List<EntityBase>();
            if( currentPath.BridgeConfiguration.Values != null ) {
                items.AddRange( currentPath.BridgeConfiguration.Values.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) );
            }
            items.AddRange( currentPath.LimiterValues.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) );
            items.AddRange( currentPath.Values.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) );
            items.AddRange( currentPath.EqCurveParameters.SelectMany( c => c.Values.Where( i => presetMetadata.PresetMembers.Any( x => x.MethodNumber == i.MethodNumber && x.ObjectNumber == i.ObjectNumber ) ) ) );
            return items;
        }
    }
}
