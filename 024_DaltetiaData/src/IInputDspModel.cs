/*
 * Exposes an input DSP's entity values, EQ curve parameter groups, high-pass filter choices,
 * preset number, stereo link and untyped device reference.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IInputDspModel
   {
      IReadOnlyList<EntityBase> Values { get; }
      IReadOnlyList<EntityGroupBase> EqCurveParameters { get; }
      IReadOnlyList<ISupportedFilter> HighPassFilters { get; }
      object Device { get; }
      PresetNumber PresetNumber { get; }
      StereoLink StereoLink { get; }
   }
}
