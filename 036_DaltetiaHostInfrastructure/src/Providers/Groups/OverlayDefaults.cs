using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;
using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
  /// <summary>
  /// Resolves a parameter's default reference values from the loaded <see cref="IDefaultDeviceValues"/>, drawing the defaults from the
  /// concrete input entities (<see cref="InputDelayTime"/>, <see cref="BellFrequencyInput"/>, <see cref="BellWidthInput"/>, ...) and
  /// caching them per parameter. Gain-like parameters and mute always use a default of 0.
  /// </summary>
  internal sealed class OverlayDefaults
  {
    private readonly Lazy<IDefaultDeviceValues> _defaults;
    private readonly Dictionary<OverlayParam, double> _cache = new Dictionary<OverlayParam, double>();
    private readonly object _sync = new object();

    public OverlayDefaults(IDefaultDeviceValuesProvider provider)
    {
      // A null provider, or one returning null, leaves every looked-up default at 0. The fetch
      // runs once, on the first lookup that needs it.
      _defaults = new Lazy<IDefaultDeviceValues>(() => provider?.FetchDefault());
    }

    /// <summary>The default reference for <paramref name="param"/>, in units (0 when no defaults are loaded, e.g. mock).</summary>
    public double DefaultUnits(OverlayParam param)
    {
      // Gain-like params and mute never consult the device defaults, so they use neither the cache
      // nor the fetch.
      if (OverlayParams.IsGainLike(param) || param == OverlayParam.Mute) return 0;
      // Lookup runs under the lock, so concurrent callers fetch the defaults only once. A 0 from a
      // failed lookup is cached too and never retried.
      lock (_sync)
      {
        if (_cache.TryGetValue(param, out double cached)) return cached;
        double value = Lookup(param);
        _cache[param] = value;
        return value;
      }
    }

    /// <summary>Converts a units reference to this parameter's document reference (the compact element's persisted value).
    /// A units reference that is the parameter's current default is canonicalized away (→ <c>0</c>, the "unset → default" sentinel).
    /// A delay at or below its current default also maps to <c>0</c>. Everything else converts directly.</summary>
    public double ToDocument(OverlayParam param, double units)
    {
      double currentDefault = DefaultUnits(param);
      if (GroupValues.AreEqual(units, currentDefault)) return 0; // canonicalized away
      // A delay below its default is stored as 0, so it reads back as the default. With a default
      // of 5, a delay of 3 reads back as 5.
      if (param == OverlayParam.Delay && units <= currentDefault) return 0;
      return units;
    }

    /// <summary>Converts a stored document reference back to its units: the <c>0</c> sentinel resolves to the parameter's current default.</summary>
    public double ToUnits(OverlayParam param, double documentValue) => documentValue == 0 ? DefaultUnits(param) : documentValue;

    /// <summary>Returns a canonical form of a <b>units</b> <paramref name="values"/> map: a reference that <see cref="ToDocument"/> canonicalizes
    /// away is set to zero, so e.g. a bell frequency unchanged from its default reads as zero.</summary>
    public GroupValues Canonical(GroupValues values)
    {
      GroupValues result = values;
      // Each value passes through ToUnits first, so a 0 entry stays 0. Entries come from values,
      // not result, so reassigning result does not disturb the loop.
      foreach (System.Collections.Generic.KeyValuePair<OverlayParam, double> pair in values.NonDefault)
        if (ToDocument(pair.Key, ToUnits(pair.Key, pair.Value)) == 0) result = result.With(pair.Key, 0);
      return result;
    }

    private double Lookup(OverlayParam param)
    {
      IDefaultDeviceValues defaults = _defaults.Value;
      if (defaults == null) return 0;
      try
      {
        (string kind, int index, string suffix) = OverlayParamMap.Decompose(param);
        // Delay and high-shelf frequency each have a single default entity, found by type. Banded
        // params use the 0-based index from Decompose.
        switch (param)
        {
          case OverlayParam.Delay:
            return defaults.GetFirst<InputDelayTime>()?.Value ?? 0;
          case OverlayParam.HighShelfFreq:
            return defaults.GetFirst<EqHighShelfFirFrequencyInput>()?.Value ?? 0;
        }

        if (kind == "Bell")
          return suffix == "Freq"
            ? defaults.GetGarsanixTypeCollection<BellFrequencyInput>().FirstOrDefault(e => e.Index == index)?.Value ?? 0
            : defaults.GetGarsanixTypeCollection<BellWidthInput>().FirstOrDefault(e => e.Index == index)?.Value ?? 0;
        if (kind == "LowShelf")
          return suffix == "Freq"
            ? defaults.GetGarsanixTypeCollection<EqLowShelfFrequencyInput>().FirstOrDefault(e => e.Index == index)?.Value ?? 0
            : defaults.GetGarsanixTypeCollection<EqLowShelfSlopeInput>().FirstOrDefault(e => e.Index == index)?.Value ?? 0;
      }
      catch (InvalidOperationException)
      {
        // Treat as "no default".
      }

      // Other params, and an InvalidOperationException from the defaults, give 0.
      return 0;
    }
  }
}
