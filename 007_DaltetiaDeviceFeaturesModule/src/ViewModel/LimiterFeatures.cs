/*
 * Puts the preset editor's limiter panels over live output channel entities. The container builds
 * a feature with a filter policy factory, and one of the Init overloads then fixes the channels.
 * Init fills a config object by reflection from the first channel's limiter entities. The
 * subclass's Create builds the panel over that config and calls the BindValue callback for each
 * value. The panel's StateChanged then writes the whole config back to every channel. The Multiple
 * classes reuse the single-channel panels unchanged and differ only in the contract they are
 * exported under.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Prism.Mvvm;

namespace Daltetia.Device.Features.Module.ViewModel
{
    /// <summary>
    /// A limiter panel of the tune crossover view over the output channels' limiter entities. The
    /// panel is the preset editor's limiter view model; its values are read from the first channel,
    /// and every change is written to the matching entity of each channel (the config properties
    /// name their entities with OutputChannelAffiliation). A value whose entity the channel lacks is
    /// left unbound.
    /// </summary>
    public abstract class LimiterFeatureBase<TConfig> : BindableBase, IOutputDeviceLimiterFeature, IMultipleOutputDeviceLimiterFeature
        where TConfig : new()
    {
        /// <summary>
        /// Built once per closed TConfig type, when the class is first used. It holds each public
        /// property of TConfig that carries OutputChannelAffiliationAttribute, paired with the
        /// attribute's EntityType. A property without the attribute, or whose attribute gives a
        /// null EntityType, is dropped, so it is never read from or written to any channel.
        /// </summary>
        private static readonly (PropertyInfo Property, Type Entity)[] Affiliations = typeof(TConfig).GetProperties()
            .Select(p => (p, p.GetCustomAttribute<OutputChannelAffiliationAttribute>()?.EntityType))
            .Where(a => a.Item2 != null).ToArray();

        /// <summary>
        /// Used only inside Init, where one export is created and then disposed around the call to
        /// Create.
        /// </summary>
        private readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
        /// <summary>
        /// Set by Init. Write goes through every entry, while initial values and quantised steps
        /// come only from index 0.
        /// </summary>
        private List<IOutputDspModel> _channels;
        /// <summary>
        /// Set only by the single-channel Init. It stays null when the list overload is used on a
        /// new instance, and Write then skips the refresh.
        /// </summary>
        private RefreshHidesMediator _refreshHides;

        protected LimiterFeatureBase(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, string title)
        {
            _filterPolicyFactory = filterPolicyFactory;
            Title = title;
        }

        public string Title { get; }

        /// <summary>The preset editor's limiter view model (its type is named only in the subclasses' bodies).</summary>
        public INotifyPersistableStateChanged Limiter { get; private set; }

        /// <summary>
        /// Single-channel path. The mediator is stored before the shared Init runs because the
        /// StateChanged handler wired there calls Write, which refreshes it.
        /// </summary>
        public void Init(IOutputDspModel channel, RefreshHidesMediator refreshHidesMediator, string oemId)
        {
            _refreshHides = refreshHidesMediator;
            Init(new[] { channel }, oemId);
        }

        /// <summary>
        /// Several-channel path: the panel is built with a null oemId, and no mediator is stored.
        /// </summary>
        public void Init(IEnumerable<IOutputDspModel> channels) => Init(channels, null);

        /// <summary>
        /// Precondition: channels must hold at least one item, since _channels[0] throws
        /// ArgumentOutOfRangeException on an empty list. ToList copies the sequence, so later
        /// changes to the caller's sequence do not change which channels Write reaches.
        /// </summary>
        private void Init(IEnumerable<IOutputDspModel> channels, string oemId)
        {
            _channels = channels.ToList();
            // A fresh config on each call. A property whose entity the first channel lacks keeps
            // whatever the parameterless constructor of TConfig gives it.
            var config = new TConfig();
            foreach (var (property, entityType) in Affiliations)
            {
                var entity = Find(_channels[0], entityType);
                // The entity's Value type must match the config property's type, because
                // PropertyInfo.SetValue does no numeric conversion. For example, a boxed double
                // Value fits a double property, but putting it into a float property throws
                // ArgumentException.
                if (entity != null) property.SetValue(config, ValueProperty(entity).GetValue(entity));
            }

            // The export is disposed when this block ends. The subclasses' Create methods call
            // bind before returning, which keeps every use of filters.Value inside the block.
            using (var filters = _filterPolicyFactory.CreateExport())
            {
                Limiter = Create(config, oemId, (entityType, setPolicy, get, set, setCursor, value) =>
                {
                    // A missing entity ends the binding here, and so does an entity whose
                    // QuantisedValues is null; either way no policy, value or cursor is set.
                    var steps = Find(_channels[0], entityType)?.QuantisedValues;
                    if (steps == null) return;
                    // The policy made from the steps is handed over before the value from config
                    // is written through set. The cursor comes last, built over the same steps and
                    // the same get/set pair as the panel's property.
                    setPolicy(filters.Value.Create(steps));
                    set(value);
                    var cursor = new DoubleDialCursorProvider(steps, get, set);
                    cursor.Situate();
                    setCursor(cursor);
                });
            }

            // Subscribed only after Create returns, so state changes raised while the panel is
            // built and bound never trigger Write. Each later change writes every affiliated value
            // of config, not just the one that changed.
            Limiter.StateChanged += (s, e) => Write(config);
        }

        /// <summary>Binds one value of the panel to its entity's quantised steps: filter policy, value and dial.</summary>
        protected delegate void BindValue(Type entityType, Action<IDoubleFilterPolicy> setPolicy, Func<double> get, Action<double> set,
            Action<DoubleDialCursorProvider> setCursor, double value);

        /// <summary>Makes the panel over <paramref name="config"/>, binding each of its values with <paramref name="bind"/>.</summary>
        protected abstract INotifyPersistableStateChanged Create(TConfig config, string oemId, BindValue bind);

        /// <summary>
        /// Reads the same config object that the subclasses hand to the panel as Subject. For
        /// example, two channels and three affiliated properties mean up to six Value setters run,
        /// one for each entity that exists on each channel.
        /// </summary>
        private void Write(TConfig config)
        {
            foreach (var channel in _channels)
                foreach (var (property, entityType) in Affiliations)
                {
                    var entity = Find(channel, entityType);
                    if (entity != null) ValueProperty(entity).SetValue(entity, property.GetValue(config));
                }

            _refreshHides?.Refresh();
        }

        /// <summary>
        /// Matches on the exact runtime type, so an entity whose type derives from entityType does
        /// not match. When a channel holds several entities of that type, only the first is used.
        /// </summary>
        private static EntityBase Find(IOutputDspModel channel, Type entityType) =>
            channel.LimiterValues.FirstOrDefault(e => e.GetType() == entityType);

        /// <summary>
        /// Looks up a public property named Value on the entity's runtime type. Every affiliated
        /// entity type needs one; otherwise GetValue or SetValue is called on null.
        /// </summary>
        private static PropertyInfo ValueProperty(EntityBase entity) => entity.GetType().GetProperty("Value");
    }

    // The Stamp models (those of StampOutputDspViewModelFactory); the Asc models have limiter archetypes of their own.

    /// <summary>The thermal (Tmax) limiter: threshold, attack and release.</summary>
    [ExportDeviceLimiterFeature(typeof(IOutputDeviceLimiterFeature), 2, LimiterArchetype.Tmax, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TmaxLimiterFeature : LimiterFeatureBase<TMaxLimiterConfig>
    {
        /// <summary>
        /// A new instance is made for each request, as CreationPolicy.NonShared sets.
        /// </summary>
        [ImportingConstructor]
        public TmaxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory, "Tmax Limiter") { }

        /// <summary>
        /// Each bind call passes the entity type, setters for the panel's filter policy, value and
        /// dial cursor, and the value that Init read into config.
        /// </summary>
        protected override INotifyPersistableStateChanged Create(TMaxLimiterConfig config, string oemId, BindValue bind)
        {
            // Subject is the same config object that Write reads back on each StateChanged.
            var vm = new TmaxLimiterViewModel(oemId, false) { Subject = config };
            bind(typeof(LimitThermalThreshold), p => vm.ThresholdFilterPolicy = p, () => vm.Threshold, v => vm.Threshold = v, c => vm.ThresholdDialCursor = c, config.Threshold);
            bind(typeof(LimitThermalAttackTime), p => vm.AttackFilterPolicy = p, () => vm.Attack, v => vm.Attack = v, c => vm.AttackDialCursor = c, config.Attack);
            bind(typeof(LimitThermalReleaseTime), p => vm.ReleaseFilterPolicy = p, () => vm.Release, v => vm.Release = v, c => vm.ReleaseDialCursor = c, config.Release);
            // The hidden flags are copied once from config after the values are bound; bind never
            // touches them.
            vm.IsThresholdHidden = config.IsThresholdHidden;
            vm.IsAttackHidden = config.IsAttackHidden;
            vm.IsReleaseHidden = config.IsReleaseHidden;
            return vm;
        }
    }

    /// <summary>The voltage (Vx) limiter: mode, thresholds, overshoots and split frequency.</summary>
    [ExportDeviceLimiterFeature(typeof(IOutputDeviceLimiterFeature), 1, LimiterArchetype.Vx, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VxLimiterFeature : LimiterFeatureBase<VxLimiterConfig>
    {
        [ImportingConstructor]
        public VxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory, "Vx Limiter") { }

        /// <summary>
        /// Follows the same pattern as the Tmax panel, with six bound values. IsVxMode is copied
        /// straight from config and gets no steps, policy or cursor.
        /// </summary>
        protected override INotifyPersistableStateChanged Create(VxLimiterConfig config, string oemId, BindValue bind)
        {
            var vm = new VxLimiterViewModel(oemId, false) { Subject = config };
            bind(typeof(LimitThresholdVolts), p => vm.ThresholdFilterPolicy = p, () => vm.Threshold, v => vm.Threshold = v, c => vm.ThresholdDialCursor = c, config.Threshold);
            bind(typeof(LimitThreshold1), p => vm.ThresholdAscFilterPolicy = p, () => vm.ThresholdAsc, v => vm.ThresholdAsc = v, c => vm.ThresholdAscDialCursor = c, config.ThresholdAsc);
            bind(typeof(LimitThreshold2), p => vm.ThresholdHiFilterPolicy = p, () => vm.ThresholdHi, v => vm.ThresholdHi = v, c => vm.ThresholdHiDialCursor = c, config.ThresholdHi);
            bind(typeof(LimitHeadroom1), p => vm.OvershootFilterPolicy = p, () => vm.Overshoot, v => vm.Overshoot = v, c => vm.OvershootDialCursor = c, config.Overshoot);
            bind(typeof(LimitHeadroom2), p => vm.OvershootHiFilterPolicy = p, () => vm.OvershootHi, v => vm.OvershootHi = v, c => vm.OvershootHiDialCursor = c, config.OvershootHi);
            bind(typeof(LimitSplitFrequency), p => vm.VxFrequencyFilterPolicy = p, () => vm.VxFrequency, v => vm.VxFrequency = v, c => vm.VxFrequencyDialCursor = c, config.VxFrequency);
            vm.IsVxMode = config.IsVxMode;
            vm.IsVxModeHidden = config.IsVxModeHidden;
            vm.IsThresholdHidden = config.IsThresholdHidden;
            vm.IsThresholdAscHidden = config.IsThresholdAscHidden;
            vm.IsThresholdHiHidden = config.IsThresholdHiHidden;
            vm.IsOvershootHidden = config.IsOvershootHidden;
            vm.IsOvershootHiHidden = config.IsOvershootHiHidden;
            vm.IsVxFrequencyHidden = config.IsVxFrequencyHidden;
            return vm;
        }
    }

    /// <summary>The excursion (Xmax) limiter: threshold, frequency and minimum frequency.</summary>
    [ExportDeviceLimiterFeature(typeof(IOutputDeviceLimiterFeature), 3, LimiterArchetype.Xmax, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class XmaxLimiterFeature : LimiterFeatureBase<XMaxLimiterConfig>
    {
        [ImportingConstructor]
        public XmaxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory, "Xmax Limiter") { }

        /// <summary>
        /// Three bound values, each found on the first channel by its own excursion entity type.
        /// </summary>
        protected override INotifyPersistableStateChanged Create(XMaxLimiterConfig config, string oemId, BindValue bind)
        {
            var vm = new XmaxLimiterViewModel(oemId, false) { Subject = config };
            bind(typeof(LimitExcursionThreshold), p => vm.ThresholdFilterPolicy = p, () => vm.Threshold, v => vm.Threshold = v, c => vm.ThresholdDialCursor = c, config.Threshold);
            bind(typeof(LimitExcursionFrequency), p => vm.FrequencyFilterPolicy = p, () => vm.Frequency, v => vm.Frequency = v, c => vm.FrequencyDialCursor = c, config.Frequency);
            bind(typeof(LimitExcursionMinFrequency), p => vm.MinFrequencyFilterPolicy = p, () => vm.MinFrequency, v => vm.MinFrequency = v, c => vm.MinFrequencyDialCursor = c, config.MinFrequency);
            vm.IsThresholdHidden = config.IsThresholdHidden;
            vm.IsFrequencyHidden = config.IsFrequencyHidden;
            vm.IsMinFrequencyHidden = config.IsMinFrequencyHidden;
            return vm;
        }
    }

    // The same limiters over several selected output channels.
    [ExportDeviceLimiterFeature(typeof(IMultipleOutputDeviceLimiterFeature), 2, LimiterArchetype.Tmax, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MultipleTmaxLimiterFeature : TmaxLimiterFeature
    {
        /// <summary>
        /// Reuses the title and Create of TmaxLimiterFeature; only the exported contract differs,
        /// and the same holds for the Vx and Xmax classes below.
        /// </summary>
        [ImportingConstructor]
        public MultipleTmaxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory) { }
    }

    [ExportDeviceLimiterFeature(typeof(IMultipleOutputDeviceLimiterFeature), 1, LimiterArchetype.Vx, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MultipleVxLimiterFeature : VxLimiterFeature
    {
        [ImportingConstructor]
        public MultipleVxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory) { }
    }

    [ExportDeviceLimiterFeature(typeof(IMultipleOutputDeviceLimiterFeature), 3, LimiterArchetype.Xmax, SupportedModelTypes.Stamp44M,
        SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42,
        SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M, SupportedModelTypes.Stamp48MII,
        SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MultipleXmaxLimiterFeature : XmaxLimiterFeature
    {
        [ImportingConstructor]
        public MultipleXmaxLimiterFeature(ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory) : base(filterPolicyFactory) { }
    }
}
