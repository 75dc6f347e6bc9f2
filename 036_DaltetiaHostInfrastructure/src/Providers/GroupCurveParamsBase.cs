using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Base for one group's EQ curve parameters. Concrete subclasses
    /// (<see cref="GroupLowShelfCurveParams"/>,
    /// <see cref="GroupBellCurveParams"/>,
    /// <see cref="GroupHighShelfFirCurveParams"/>) expose typed scalar
    /// properties that read from and write to the owning
    /// <see cref="GroupModel"/> by <see cref="OverlayParam"/>.
    /// </summary>
    public abstract class GroupCurveParamsBase
    {
        /// <summary>
        /// Receives every changed overlay key; each subclass reacts only to the keys of its own
        /// band.
        /// </summary>
        internal abstract void Notify(OverlayParam param);

        /// <summary>
        /// Title used for curve naming and UI rendering.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 0-based curve index. Lowshelf: 0/1, Bell: 0/1/2/3/4/5.
        /// </summary>
        public int Index { get; internal set; }

        /// <summary>
        /// The group model that owns the band layer this params
        /// instance edits.
        /// </summary>
        internal GroupModel Owner { get; private set; }

        /// <summary>
        /// Until Bind is called, Read returns 0 and Write does nothing.
        /// </summary>
        internal void Bind(GroupModel owner) => Owner = owner;

        /// <summary>Reads the value from the band layer
        /// keyed by <paramref name="param"/>.</summary>
        protected double Read(OverlayParam param) => Owner?.ValueOf(param) ?? default;

        /// <summary>Writes <paramref name="units"/> into the band
        /// layer under <paramref name="param"/>.</summary>
        protected void Write(OverlayParam param, double units)
        {
            Owner?.SetValue(param, units);
        }

        /// <summary>
        /// False when unbound, because comparing a null count with 0 yields false.
        /// </summary>
        protected bool HasMembers => Owner?.Members.Count > 0;
    }
}
