/*
 * Numeric keys for reading DDN files. Object numbers identify each device section, and per-object
 * method indices name the values inside it. The file also holds file-size and count limits,
 * scaling values for conversions, and the bit layout of a compact method key. Entity factories
 * match an object number and a method index against these tables to choose an entity type. Method
 * indices repeat across objects, so an index only has meaning together with its object number.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;

#nullable disable

namespace Daltetia.FullMode.Module.DdnProviders.Configuration
{
    /// <summary>
    /// Constants used in DDN file processing
    /// </summary>
    internal static class DdnConstants
    {
        /// <summary>
        /// Indices under object 9. PowerSupplyEntityFactory maps every index listed here to an
        /// entity type. The indices are sparse, so the gaps are not handled by that factory.
        /// </summary>
        public static class PowerSupplyMethodIndices
        {
            public const int PsuTemperature = 1;
            public const int PsuDangerTemperatureCounter = 4;
            public const int Power = 8;
            public const int PsuTemperatureLog = 9;
            public const int OverDangerPowerCounter = 13;
            public const int BrownOutCounter = 16;
            public const int OvervoltageCounter = 17;
            public const int PsuFanUnderspeedSlowCounter = 20;
            public const int PsuFanUnderspeedFastCounter = 21;
            public const int PsuFanSpeed = 22;
            public const int StartFailCounter = 23;
            public const int SupplyCurrentLog = 24;
            public const int MainsSupplyCurrent = 25;
            public const int SupplyVoltsPeak = 27;
            public const int HtOverDangerVoltageCounter = 41;
            public const int HtUnderVoltageCounter = 42;
            public const int HtRailVoltagePlus = 44;
            public const int HtRailVoltageMinus = 45;
            public const int PowerLog = 47;
        }

        /// <summary>
        /// Indices under object 4. Values 1, 4 and 9 also appear as power supply indices, so a
        /// lookup must check the object number before the index.
        /// </summary>
        public static class DspPanelMethodIndices
        {
            public const int DspTemperature = 1;
            public const int DspTemperatureCounter = 4;
            public const int PowerCyclesCounter = 6;
            public const int TemperatureLog = 9;
            public const int DspTemperatureLog = 10;
            public const int SupplyLog = 16;
            public const int FanDrivePercent = 18;
            public const int FanSpeedAmp = 22;
            public const int HeatsinkTemperature = 23;
            public const int HeatsinkTemperatureCounter = 28;
            public const int HeatsinkTemperatureLog = 29;
            public const int FanUnderspeedSlowCounter = 32;
            public const int FanUnderspeedFastCounter = 33;
            public const int FrontPanelFirmwareVersion = 34;
            public const int ElapsedDays = 35;
            public const int ElapsedMins = 36;
        }

        /// <summary>
        /// Used for each of the eight amp channel objects, so the same index reads the same kind of
        /// value on every channel.
        /// </summary>
        public static class AmpChannelMethodIndices
        {
            public const int VhfMuteCounter = 14;
            public const int VhfShutdownCounter = 15;
            public const int OvercurrentCounter = 16;
            public const int GainReductionLog = 21;
            public const int ProtectLog = 23;
            public const int CurrentLog = 24;
            public const int DcFaultCounter = 27;
            public const int ProtectReasonLog = 36;
            public const int MaxPowerPerChannel = 38;
            public const int OvercurrentShutdownCounter = 45;
        }

        /// <summary>
        /// Used for each of the eight driver channel objects.
        /// </summary>
        public static class DriverChannelMethodIndices
        {
            public const int Load = 0;
            public const int Impedance = 1;
            public const int MinImpedance = 3;
            public const int MaxImpedance = 4;
            public const int ImpedanceLog = 5;
        }

        /// <summary>
        /// Amp channel objects start at 190 and step by 25 up to 365. Each driver channel object is
        /// one above its amp object. For example, GetAmpChannelNumber(240) returns 3 and
        /// GetDriverChannelNumber(241) returns 3. Any number outside these eight gives -1 instead
        /// of throwing, so callers must check for it.
        /// </summary>
        public static class ObjectNumbers
        {
            public const int DeviceSettings = 1;
            public const int SoftwareVersions = 3;
            public const int DspPanelDiagnostics = 4;
            public const int PowerSupply = 9;

            /// <summary>
            /// Gets the amp channel number from object number
            /// </summary>
            public static int GetAmpChannelNumber(int objectNumber) => objectNumber switch
            {
                190 => 1,
                215 => 2,
                240 => 3,
                265 => 4,
                290 => 5,
                315 => 6,
                340 => 7,
                365 => 8,
                _ => -1
            };

            /// <summary>
            /// Gets the driver channel number from object number
            /// </summary>
            public static int GetDriverChannelNumber(int objectNumber) => objectNumber switch
            {
                191 => 1,
                216 => 2,
                241 => 3,
                266 => 4,
                291 => 5,
                316 => 6,
                341 => 7,
                366 => 8,
                _ => -1
            };

            /// <summary>
            /// Range of amp channel object numbers
            /// </summary>
            public static readonly IReadOnlyCollection<int> AmpChannels = new ReadOnlyCollection<int>(new[]
            {
                190, 215, 240, 265,
                290, 315, 340, 365
            });

            /// <summary>
            /// Range of driver channel object numbers
            /// </summary>
            public static readonly IReadOnlyCollection<int> DriverChannels = new ReadOnlyCollection<int>(new[]
            {
                191, 216, 241, 266,
                291, 316, 341, 366
            });
        }

        /// <summary>
        /// Indices under object 1.
        /// </summary>
        public static class DeviceSettingsMethodIndices
        {
            public const int DevVersion = 0;
            public const int DevBanner = 2;
            public const int DevHardwareVersion = 3;
            public const int DevName = 7;
            public const int DevConfigName = 8;
            public const int DevSecure = 19;
        }

        /// <summary>
        /// Indices under object 3. SoftwareVersionsEntityFactory reads both values as int entities.
        /// </summary>
        public static class SoftwareVersionsMethodIndices
        {
            public const int CrcArm = 24;
            public const int CrcDsp = 25;
        }

        /// <summary>
        /// The size limits come out to 104,857,600 bytes for a file and 10,485,760 bytes for a
        /// blob. Both are well inside the int range used for them.
        /// </summary>
        public static class FileLimits
        {
            public const int MaxFileSize = 100 * 1024 * 1024; // 100MB
            public const int MaxObjectCount = 1000;
            public const int MaxMethodCount = 1000;
            public const int MaxBlobSize = 10 * 1024 * 1024; // 10MB
            public const int MaxPasswordLength = 256;
        }

        public static class ConversionConstants
        {
            /// <summary>
            /// LogDbScalingVal20 is 20 times LogDbScalingVal: 20 × 200 = 4000.
            /// </summary>
            public const double LogDbScalingVal = 200.0;
            public const double LogDbScalingVal20 = 4000.0;
            public const double HertzBaseFrequency = 1000.0;
            public const double HertzRoundingThreshold = 100.0;
            /// <summary>
            /// XORing a byte with 0xFF inverts all eight bits. Applying it twice gives back the
            /// original byte.
            /// </summary>
            public const byte PasswordXorKey = 0xFF;
        }

        /// <summary>
        /// The masks and shifts describe a packed key. The low 16 bits hold the method index, bits
        /// 16–19 the voice and bits 20–23 the layer. For example, 0x00230005 gives index 0x230005
        /// &amp; 0xFFFF = 5, voice (0x230005 &gt;&gt; 16) &amp; 0x0F = 3, and layer (0x230005
        /// &gt;&gt; 20) &amp; 0x0F = 2.
        /// </summary>
        public static class CompactMethodKey
        {
            public const int MindexMask = 0xFFFF;
            public const int VoiceShift = 16;
            public const int LayerShift = 20;
            public const int VoiceMask = 0x0F;
            public const int LayerMask = 0x0F;
        }
    }
}
