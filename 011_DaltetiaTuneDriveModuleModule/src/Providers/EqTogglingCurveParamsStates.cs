/*
 * Holds serializable snapshots of equalizer curve parameters, with one sealed class for each input
 * or output curve kind, all derived from an abstract base that carries an Index. The XmlInclude
 * list lets XmlSerializer write and read a base-typed reference as any of the six derived classes.
 * The interfaces define the snapshot contract: a participant builds a toggle memento, either bare
 * or from a list of entity groups, or a reset memento from such a list, and each memento can
 * restore what it captured.
 */
namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// A new class derived from the base needs its own XmlInclude here, or XmlSerializer fails when
    /// it meets that type through a base-typed reference.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(InputLowShelfCurveParamsState))]
    [System.Xml.Serialization.XmlInclude(typeof(OutputLowShelfCurveParamsState))]
    [System.Xml.Serialization.XmlInclude(typeof(OutputHighShelfCurveParamsState))]
    [System.Xml.Serialization.XmlInclude(typeof(OutputBellCurveParamsState))]
    [System.Xml.Serialization.XmlInclude(typeof(InputHighShelFirCurveParamsState))]
    [System.Xml.Serialization.XmlInclude(typeof(InputBellCurveParamsState))]
    public abstract class EqTogglingCurveParamsStateBase
    {
        public int Index { get; set; }
    }

    [System.Serializable]
    public sealed class InputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }
        /// <summary>
        /// Gain, UnflattenedGain and IsFlat are kept as separate values, so a round trip through
        /// serialization keeps all three, whatever their relation elsewhere.
        /// </summary>
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputHighShelFirCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        /// <summary>
        /// This class is the only one with IsEnabled, and it has neither Width nor Slope.
        /// </summary>
        public bool IsEnabled { get; set; }
        public double Gain { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputHighShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    interface IEqCurveParametersToggleParticipant
    {
        IToggleEqMemento      CreateMemento();
        /// <summary>
        /// Next to the parameterless overload, these overloads take the entity groups that make up
        /// the initial state.
        /// </summary>
        IToggleEqMemento      CreateMemento     (System.Collections.Generic.IReadOnlyList<Daltetia.Data.EntityGroupBase> initialState);
        IToggleResetEqMemento CreateResetMemento(System.Collections.Generic.IReadOnlyList<Daltetia.Data.EntityGroupBase> initialState);
    }

    interface IToggleEqMemento
    {
        /// <summary>
        /// Only the toggle memento exposes its captured state, while the reset memento offers
        /// nothing but Restore.
        /// </summary>
        EqTogglingCurveParamsStateBase RestoreState    { get; }

        void Restore();
    }

    interface IToggleResetEqMemento
    {
        void Restore();
    }
}
