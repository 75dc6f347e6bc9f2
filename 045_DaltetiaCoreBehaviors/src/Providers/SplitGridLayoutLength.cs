/*
 * Serializable record of one grid row or column, written as compact XML attributes: its length
 * value and unit, its minimum length and its position index.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;

namespace Daltetia.Core.Behaviors.Providers
{
    [Serializable]
    [DebuggerDisplay("Value: {Value}, Unit: {GridUnitType},  Min length: {MinLength}, Row index: {Index}", Target = typeof(SplitGridLayoutLength))]
    public sealed class SplitGridLayoutLength
    {
        /// <summary>
        /// Read together with GridUnitType; for example, a value of 2 with Star means a 2* share.
        /// </summary>
        [XmlAttribute("len")]
        public double Value { get; set; }

        [XmlAttribute("unit")]
        public GridUnitType GridUnitType { get; set; }

        [XmlAttribute("minLen")]
        public double MinLength { get; set; }

        [XmlAttribute("idx")]
        public int Index { get; set; }
    }
}
