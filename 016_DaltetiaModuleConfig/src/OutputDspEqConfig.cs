/*
 * Holds the output equaliser as four serializable collections: low shelves, bells, high shelves
 * and output FIR points. Clone gives a deep copy in which every element is cloned into a fresh
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("{BellEqPoints.Count} bell(s), {LowShelfs.Count} Low shelf(s), {HighShelfsPoints.Count} High shelf(s), {OutputFirPoints.Count} output FIR's")]
    public sealed class OutputDspEqConfig : ICloneable
    {
        #region Properties

        public Collection<ShelfEqPoint> LowShelfs { get; set; }

        public Collection<BellEqConfigPointConfig> BellEqPoints { get; set; }

        public Collection<ShelfEqPoint> HighShelfsPoints { get; set; }

        public Collection<OutputFirEqPoint> OutputFirPoints { get; set; }
        #endregion Properties


        #region Methods

        /// <summary>
        /// Each collection is rebuilt from clones of its elements, so editing the copy leaves the
        /// source untouched. If any of the four collections is null, Select throws
        /// ArgumentNullException and no copy is returned.
        /// </summary>
        public object Clone()
        {
            return new OutputDspEqConfig
            {
                OutputFirPoints = new Collection<OutputFirEqPoint>(OutputFirPoints.Select(i => (OutputFirEqPoint)i.Clone()).ToList()),
                LowShelfs = new Collection<ShelfEqPoint>(LowShelfs.Select(i => (ShelfEqPoint)i.Clone()).ToList()),
                BellEqPoints = new Collection<BellEqConfigPointConfig>(BellEqPoints.Select(i => (BellEqConfigPointConfig)i.Clone()).ToList()),
                HighShelfsPoints = new Collection<ShelfEqPoint>(HighShelfsPoints.Select(i => (ShelfEqPoint)i.Clone()).ToList())
            };
        }

        #endregion
    }
}
