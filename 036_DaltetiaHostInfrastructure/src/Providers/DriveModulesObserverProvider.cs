/*
 * Creates two IModulesObserver instances from one export factory, exposed as Virtual and Physical.
 * Start casts each to IModulesObserverInternal and hands it the matching supervisor from
 * AttachedDeviceSupervisors, and the cast throws if the export does not implement that interface.
 * Dispose releases both exports.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DriveModulesObserverProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DriveModulesObserverProvider : IDisposable
    {
        readonly AttachedDeviceSupervisors _supervisors;
        readonly ExportLifetimeContext<IModulesObserver> _virtualsLtc, _physicalsLtc;
        readonly IModulesObserver _virtuals, _physicals;

        [ImportingConstructor]
        public DriveModulesObserverProvider(
            AttachedDeviceSupervisors supervisors,
            ExportFactory<IModulesObserver> modulesObserverFactory)
        {
            _supervisors = supervisors;

            // Each CreateExport call yields its own instance with its own lifetime context, so the
            // two observers are separate and disposed separately.
            _virtualsLtc = modulesObserverFactory.CreateExport();
            _physicalsLtc = modulesObserverFactory.CreateExport();

            _virtuals = _virtualsLtc.Value;
            _physicals = _physicalsLtc.Value;
        }

        public IModulesObserver Physical => _physicals;
        public IModulesObserver Virtual => _virtuals;

        /// <summary>
        /// True when either observer reports at least one active module.
        /// </summary>
        public bool AnyModules => Virtual.ActiveModules.Any() || Physical.ActiveModules.Any();

        public void Start()
        {
            ((IModulesObserverInternal)_virtuals).Start(_supervisors.Virtual);
            ((IModulesObserverInternal)_physicals).Start(_supervisors.Physical);
        }

        #region IDisposable

        bool _isDisposed;

        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _virtualsLtc.Dispose();
                    _physicalsLtc.Dispose();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
