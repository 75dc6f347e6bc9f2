/*
 * Holds the input EQ's shelf, bell, FIR high-shelf and high-pass points, and makes deep copies of
 * them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// The input's EQ. Clone copies every point, so all four members must be set.
    /// </summary>
    [Serializable]
    public sealed class InputDspEqConfig : ICloneable
    {
        public Collection<ShelfEqPoint> LowShelfs { get; set; }

        public Collection<BellEqConfigPointConfig> Bells { get; set; }

        public InputFirEqPoint FirHighShelf { get; set; }

        public InputHighPassEqPointConfig HighPass { get; set; }

        public object Clone()
        {
            // Each list is rebuilt from cloned points, so adding, removing or editing points on
            // the copy leaves the original unchanged. A null collection makes Select throw
            // ArgumentNullException.
            return new InputDspEqConfig
            {
                LowShelfs = new Collection<ShelfEqPoint>(LowShelfs.Select(i => (ShelfEqPoint)i.Clone()).ToList()),
                Bells = new Collection<BellEqConfigPointConfig>(Bells.Select(i => (BellEqConfigPointConfig)i.Clone()).ToList()),
                FirHighShelf = (InputFirEqPoint)FirHighShelf.Clone(),
                HighPass = (InputHighPassEqPointConfig)HighPass.Clone()
            };
        }
    }
}
