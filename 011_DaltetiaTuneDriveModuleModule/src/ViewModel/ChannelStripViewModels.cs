/*
 * Defines the channel strip view models the strip UI binds to: a base with three display commands
 * and a virtual Dispose, an input strip, and an abstract output strip holding what Stamp and Asc
 * outputs share. Each constructor only stores its arguments in get-only properties, so a strip is
 * fixed to the entities, cursors and meters it was given. The commands are the only settable
 * members and are assigned after construction. Dispose releases only the thumbnails and, in the
 * subclasses, the protection observers; each subclass calls the base first and then disposes its
 * own two observers. Entities, cursors, filter policies and meters are never disposed by a strip.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Channel strip of the selected channel: the knobs edit the entities through their dial
    /// cursors, the commands ask the graphing area for the channel's EQ, crossover or logs.
    /// </summary>
    internal abstract class DspChannelViewModelBase : BindableBase, IDisposable
    {
        /// <summary>
        /// No constructor here sets the commands; they stay null until assigned, and a binding to a
        /// null command does nothing.
        /// </summary>
        public ICommand ShowEqCurveCommand { get; set; }

        public ICommand ShowXOverCurveCommand { get; set; }

        public ICommand ShowLogsCommand { get; set; }

        /// <summary>
        /// Does nothing in the base; each concrete strip overrides it to release its thumbnails.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Adds no members beyond DspChannelViewModelBase.
    /// </summary>
    internal abstract class InputChannelViewModelBase : DspChannelViewModelBase
    {
    }

    /// <summary>
    /// Strip of a DSP input: gain, delay, polarity and the EQ and crossover thumbnails.
    /// </summary>
    internal sealed class InputDspViewModel : InputChannelViewModelBase
    {
        /// <summary>
        /// No argument is checked for null. A null thumbnail shows up only when Dispose throws
        /// NullReferenceException.
        /// </summary>
        public InputDspViewModel(DriveModule module,
                                 BandInfoPath bandInfoPath,
                                 InputMute mute,
                                 InputGain gain,
                                 InputHideGain hideGain,
                                 ISmoothedMeterLevel gainMeter,
                                 IDoubleFilterPolicy gainFilterPolicy,
                                 DoubleDialCursorProvider gainDialCursor,
                                 DoubleCollection gainTicks,
                                 InputDelayTime delay,
                                 InputHideDelay hideDelay,
                                 IDoubleFilterPolicy delayFilterPolicy,
                                 DoubleDialCursorProvider delayDialCursor,
                                 InputPolarity polarity,
                                 InputHidePolarity hidePolarity,
                                 StereoLink stereoLink,
                                 Muteall muteAll,
                                 GroupsSupervisorProvider groupsProvider,
                                 InputChannelEqThumbnailCurveViewModel eqThumbnail,
                                 InputChannelXoverThumbnailCurveViewModel xoverThumbnail)
        {
            // LogicalName is read through Module on every access, so it follows the module's
            // current name.
            Module = module;
            BandInfoPath = bandInfoPath;
            Mute = mute;
            Gain = gain;
            HideGain = hideGain;
            // The meter is only stored and exposed; this strip never disposes it.
            GainMeter = gainMeter;
            GainFilterPolicy = gainFilterPolicy;
            // The gain knob is made of this cursor, its filter policy and the tick values; the
            // delay knob has a cursor and policy but no ticks.
            GainDialCursor = gainDialCursor;
            GainTicks = gainTicks;
            Delay = delay;
            HideDelay = hideDelay;
            DelayFilterPolicy = delayFilterPolicy;
            DelayDialCursor = delayDialCursor;
            Polarity = polarity;
            HidePolarity = hidePolarity;
            StereoLink = stereoLink;
            MuteAll = muteAll;
            // Stored for binding only and not released on Dispose.
            GroupsProvider = groupsProvider;
            EqThumbnail = eqThumbnail;
            XoverThumbnail = xoverThumbnail;
        }

        public DriveModule Module { get; }
        public string LogicalName => Module.LogicalName;
        public BandInfoPath BandInfoPath { get; }
        public InputMute Mute { get; }
        public InputGain Gain { get; }
        public InputHideGain HideGain { get; }
        public ISmoothedMeterLevel GainMeter { get; }
        public IDoubleFilterPolicy GainFilterPolicy { get; }
        public DoubleDialCursorProvider GainDialCursor { get; }
        public DoubleCollection GainTicks { get; }
        public InputDelayTime Delay { get; }
        public InputHideDelay HideDelay { get; }
        public IDoubleFilterPolicy DelayFilterPolicy { get; }
        public DoubleDialCursorProvider DelayDialCursor { get; }
        public InputPolarity Polarity { get; }
        public InputHidePolarity HidePolarity { get; }
        public StereoLink StereoLink { get; }
        public Muteall MuteAll { get; }
        public GroupsSupervisorProvider GroupsProvider { get; }
        public InputChannelEqThumbnailCurveViewModel EqThumbnail { get; }
        public InputChannelXoverThumbnailCurveViewModel XoverThumbnail { get; }

        /// <summary>
        /// No disposed flag, so a second call disposes both thumbnails again.
        /// </summary>
        public override void Dispose()
        {
            EqThumbnail.Dispose();
            XoverThumbnail.Dispose();
        }
    }

    /// <summary>
    /// Output strip: the parts every amplifier architecture shares.
    /// </summary>
    internal abstract class OutputDspChannelViewModelBase : DspChannelViewModelBase
    {
        /// <summary>
        /// Several parameters share a type: two DoubleDialCursorProvider and two
        /// IDoubleFilterPolicy. Because they are passed by position, swapping gain and delay
        /// arguments still compiles. The order here also differs from InputDspViewModel: the cursor
        /// comes before ticks and meter, and the delay cursor before its policy.
        /// </summary>
        protected OutputDspChannelViewModelBase(IOutputDspModel subject,
                                                InfoBandName name,
                                                OutputMute mute,
                                                OutputGain gain,
                                                OutputHideGain hideGain,
                                                DoubleDialCursorProvider gainDialCursor,
                                                DoubleCollection gainTicks,
                                                ISmoothedMeterLevel gainMeter,
                                                IDoubleFilterPolicy gainFilterPolicy,
                                                OutputDelayTime delay,
                                                OutputHideDelay hideDelay,
                                                DoubleDialCursorProvider delayDialCursor,
                                                IDoubleFilterPolicy delayFilterPolicy,
                                                OutputPolarity polarity,
                                                OutputHidePolarity hidePolarity,
                                                Muteall muteAll,
                                                string oemId,
                                                OutputChannelEqThumbnailCurveViewModel eqThumbnail,
                                                OutputChannelXoverThumbnailCurveViewModel xoverThumbnail)
        {
            Subject = subject;
            Name = name;
            Mute = mute;
            Gain = gain;
            HideGain = hideGain;
            GainDialCursor = gainDialCursor;
            GainTicks = gainTicks;
            GainMeter = gainMeter;
            GainFilterPolicy = gainFilterPolicy;
            Delay = delay;
            HideDelay = hideDelay;
            DelayDialCursor = delayDialCursor;
            DelayFilterPolicy = delayFilterPolicy;
            Polarity = polarity;
            HidePolarity = hidePolarity;
            MuteAll = muteAll;
            // Stored as given; it may be null.
            OemId = oemId;
            EqThumbnail = eqThumbnail;
            XoverThumbnail = xoverThumbnail;
        }

        /// <summary>
        /// The output channel this strip edits.
        /// </summary>
        public IOutputDspModel Subject { get; }
        public InfoBandName Name { get; }
        public OutputMute Mute { get; }
        public OutputGain Gain { get; }
        public OutputHideGain HideGain { get; }
        public DoubleDialCursorProvider GainDialCursor { get; }
        public DoubleCollection GainTicks { get; }
        public ISmoothedMeterLevel GainMeter { get; }
        public IDoubleFilterPolicy GainFilterPolicy { get; }
        public OutputDelayTime Delay { get; }
        public OutputHideDelay HideDelay { get; }
        public DoubleDialCursorProvider DelayDialCursor { get; }
        public IDoubleFilterPolicy DelayFilterPolicy { get; }
        public OutputPolarity Polarity { get; }
        public OutputHidePolarity HidePolarity { get; }
        public Muteall MuteAll { get; }
        public string OemId { get; }
        public OutputChannelEqThumbnailCurveViewModel EqThumbnail { get; }
        public OutputChannelXoverThumbnailCurveViewModel XoverThumbnail { get; }

        /// <summary>
        /// Only the thumbnails are released; the shared entities stay alive.
        /// </summary>
        public override void Dispose()
        {
            EqThumbnail.Dispose();
            XoverThumbnail.Dispose();
        }
    }

    /// <summary>
    /// Output strip of a Stamp amplifier: clip indicator, amplifier and driver protection.
    /// </summary>
    internal sealed class StampOutputDspViewModel : OutputDspChannelViewModelBase
    {
        /// <summary>
        /// ampClip sits between hidePolarity and muteAll but is kept here and not passed to the
        /// base. The two protection observers come last.
        /// </summary>
        public StampOutputDspViewModel(IOutputDspModel subject,
                                       InfoBandName name,
                                       OutputMute mute,
                                       OutputGain gain,
                                       OutputHideGain hideGain,
                                       DoubleDialCursorProvider gainDialCursor,
                                       DoubleCollection gainTicks,
                                       ISmoothedMeterLevel gainMeter,
                                       IDoubleFilterPolicy gainFilterPolicy,
                                       OutputDelayTime delay,
                                       OutputHideDelay hideDelay,
                                       DoubleDialCursorProvider delayDialCursor,
                                       IDoubleFilterPolicy delayFilterPolicy,
                                       OutputPolarity polarity,
                                       OutputHidePolarity hidePolarity,
                                       AmpClip ampClip,
                                       Muteall muteAll,
                                       string oemId,
                                       OutputChannelEqThumbnailCurveViewModel eqThumbnail,
                                       OutputChannelXoverThumbnailCurveViewModel xoverThumbnail,
                                       IProtectionMeterObserver ampProtection,
                                       IProtectionMeterObserver driverProtection)
            : base(subject, name, mute, gain, hideGain, gainDialCursor, gainTicks, gainMeter, gainFilterPolicy,
                   delay, hideDelay, delayDialCursor, delayFilterPolicy, polarity, hidePolarity, muteAll, oemId,
                   eqThumbnail, xoverThumbnail)
        {
            AmpClip = ampClip;
            AmpProtection = ampProtection;
            // Both observers are owned by this strip and disposed with it.
            DriverProtection = driverProtection;
        }

        public AmpClip AmpClip { get; }
        public IProtectionMeterObserver AmpProtection { get; }
        public IProtectionMeterObserver DriverProtection { get; }

        /// <summary>
        /// The base runs first. If a thumbnail's Dispose throws, the protection observers are left
        /// undisposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            AmpProtection.Dispose();
            DriverProtection.Dispose();
        }
    }

    /// <summary>
    /// Output strip of an Asc amplifier: thermal and excursion limiters.
    /// </summary>
    internal sealed class AscOutputDspViewModel : OutputDspChannelViewModelBase
    {
        /// <summary>
        /// The same shared arguments as Stamp, in the same order, minus the clip. The two limiter
        /// observers come last.
        /// </summary>
        public AscOutputDspViewModel(IOutputDspModel subject,
                                     InfoBandName name,
                                     OutputMute mute,
                                     OutputGain gain,
                                     OutputHideGain hideGain,
                                     DoubleDialCursorProvider gainDialCursor,
                                     DoubleCollection gainTicks,
                                     ISmoothedMeterLevel gainMeter,
                                     IDoubleFilterPolicy gainFilterPolicy,
                                     OutputDelayTime delay,
                                     OutputHideDelay hideDelay,
                                     DoubleDialCursorProvider delayDialCursor,
                                     IDoubleFilterPolicy delayFilterPolicy,
                                     OutputPolarity polarity,
                                     OutputHidePolarity hidePolarity,
                                     Muteall muteAll,
                                     string oemId,
                                     OutputChannelEqThumbnailCurveViewModel eqThumbnail,
                                     OutputChannelXoverThumbnailCurveViewModel xoverThumbnail,
                                     IProtectionMeterObserver thermalLimiter,
                                     IProtectionMeterObserver excursionLimiter)
            : base(subject, name, mute, gain, hideGain, gainDialCursor, gainTicks, gainMeter, gainFilterPolicy,
                   delay, hideDelay, delayDialCursor, delayFilterPolicy, polarity, hidePolarity, muteAll, oemId,
                   eqThumbnail, xoverThumbnail)
        {
            ThermalLimiter = thermalLimiter;
            // Both limiter observers are owned by this strip and disposed with it.
            ExcursionLimiter = excursionLimiter;
        }

        public IProtectionMeterObserver ThermalLimiter { get; }
        public IProtectionMeterObserver ExcursionLimiter { get; }

        /// <summary>
        /// Same order as Stamp: thumbnails first, then the two limiters. A throw in the base skips
        /// the limiters.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ThermalLimiter.Dispose();
            ExcursionLimiter.Dispose();
        }
    }
}
