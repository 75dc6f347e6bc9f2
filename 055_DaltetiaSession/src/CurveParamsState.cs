/*
 * Serializable state records for EQ curve bands, one class per kind of band, each holding its
 * parameter values alongside an Index taken from a shared abstract base. The XmlInclude list on
 * the base lets XmlSerializer write and read a base-typed member that holds any of the nine
 * derived kinds, recording the concrete type in the XML. The group kinds carry only values, while
 * the input and output kinds also carry visibility flags and a flat state.
 */
using System.Xml.Serialization;

namespace Daltetia.Session
{
    /// <summary>
    /// XmlSerializer can only handle a derived type through a base-typed member if it is named
    /// here; a new kind left off this list makes serialization of such a member throw
    /// InvalidOperationException.
    /// </summary>
    [XmlInclude(typeof(InputLowShelfCurveParamsState))]
    [XmlInclude(typeof(OutputLowShelfCurveParamsState))]
    [XmlInclude(typeof(OutputHighShelfCurveParamsState))]
    [XmlInclude(typeof(OutputBellCurveParamsState))]
    [XmlInclude(typeof(InputHighShelFirCurveParamsState))]
    [XmlInclude(typeof(InputBellCurveParamsState))]
    [XmlInclude(typeof(GroupBellCurveParamsState))]
    [XmlInclude(typeof(GroupHighShelfFirCurveParamsState))]
    [XmlInclude(typeof(GroupLowShelfCurveParamsState))]
    [System.Serializable]
    public abstract class EqTogglingCurveParamsStateBase
    {
        /// <summary>
        /// Shared by every kind; XmlSerializer needs each property to have a public get and set,
        /// and each derived class has the implicit parameterless constructor it requires.
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// The group kinds store only parameter values, with no hidden or flat flags.
    /// </summary>
    [System.Serializable]
    public sealed class GroupBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public double Width { get; set; }
    }

    [System.Serializable]
    public sealed class GroupHighShelfFirCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
    }

    [System.Serializable]
    public sealed class GroupLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public double Slope { get; set; }
    }

    [System.Serializable]
    public sealed class InputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }

        /// <summary>
        /// Each hidden flag pairs with one parameter of this kind; UnflattenedGain is kept beside
        /// Gain and IsFlat so all three survive a round trip together.
        /// </summary>
        public bool IsFrequencyHidden { get; set; }
        public bool IsWidthHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputHighShelFirCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        /// <summary>
        /// Only this input high-shelf kind stores an enabled state, and it has its own hidden flag.
        /// </summary>
        public bool IsEnabled { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public bool IsEnabledHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsWidthHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputHighShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }
}

