/*
 * Stores per-output settings: an index, a byte array of taps or a file name, a hidden level, a
 * latency, a length and an enabled switch, all marked as XML attributes. Clone either copies them
 * or, when there are neither taps nor a file name, returns a reset point.
 */
#nullable enable
using System.Xml.Serialization;
using System;
using System.Diagnostics;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("Index:{Index}, FileName:{FileName}, Latency:{Latency}, Hidden:{IsFirHidden}, Latency:{Latency}, Length:{Length})")]
    public sealed class OutputFirEqPoint 
        : ICloneable
    {
        [XmlAttribute]
        public int Index { get; set; }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text.
        /// </summary>
        [XmlAttribute]
        public byte[]? Taps { get; set; }

        [XmlAttribute]
        public string? FileName { get; set; }

        [XmlAttribute]
        public int IsFirHidden { get; set; }

        [XmlAttribute]
        public int Latency { get; set; }

        [XmlAttribute]
        public int Length { get; set; }
        [XmlAttribute]
        public bool IsEnabled { get; set; }

        public object Clone()
        {
            // A point with null Taps and a null, empty or blank FileName clones to a reset point.
            // That point has an empty name, is disabled and has every number zero, including
            // Index, which is not copied from the source.
            if (Taps == null && string.IsNullOrWhiteSpace(FileName))
            {
                return new OutputFirEqPoint() { FileName = "", Taps = null, IsEnabled = false, IsFirHidden = 0, Latency = 0, Length = 0 };
            }
            // Taps is assigned by reference, so the clone and the source share one array and a
            // change to its bytes shows in both.
            return new OutputFirEqPoint()
            {
                Index = Index,
                Taps = Taps,
                FileName = FileName,
                IsEnabled = IsEnabled,
                IsFirHidden = IsFirHidden,
                Latency = Latency,
                Length = Length,
            };
        }
    }
}
