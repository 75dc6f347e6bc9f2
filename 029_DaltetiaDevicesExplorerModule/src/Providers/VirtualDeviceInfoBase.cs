/*
 * Holds the bindable description of one virtual device, whose identity, channel counts and brand
 * are set through internal setters. Changes to the Dante and startup settings are written straight
 * back through the session provider. AddCountNow can only be edited in debug sessions.
 */
using System.Diagnostics;
using Prism.Mvvm;
using Daltetia.Branding;
using Daltetia.Session;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [DebuggerDisplay(
        "{ModelName} {ModelNumber}/{InterfaceNo}")]
    internal abstract class VirtualDeviceInfoBase : BindableBase
    {
        public string ModelName { get; internal set; }
        public int ModelNumber { get; internal set; }
        public int InterfaceNo { get; internal set; }
        public int InputChannelCount { get;  internal set; }
        public int OutputChannelCount { get;  internal set; }
        public DeviceArchitecture Architecture { get;  internal set; }
        public bool IsDanteInstalled
        {
            get => _isDanteInstalled;
            set
            {
                // SetProperty returns true only when the value changed, so assigning the same
                // value neither raises change notification nor writes to the session. The brand
                // loaded from session state is preferred, and BrandId is used when none was
                // loaded.
                if (SetProperty(ref _isDanteInstalled, value))
                {                    
                    _sessionProvider.Update(ModelNumber, InterfaceNo, _isDanteInstalled, _addOnDbugStartup, _brandId ?? BrandId);
                }
            }
        }

        public int AddOnDbugStartup
        {
            get => _addOnDbugStartup;
            set
            {
                if (SetProperty(ref _addOnDbugStartup, value))
                {
                    _sessionProvider.Update(ModelNumber, InterfaceNo, _isDanteInstalled, _addOnDbugStartup, _brandId ?? BrandId);
                }
            }
        }

        public int AddCountNow
        {
            get
            {
                // Outside a debugger or debug session, the getter always reports 1 and the setter
                // ignores assignments. The stored value reappears once debug mode is on.
                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                    return _addCountNow;
                return 1;
            }
            set
            {
                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    SetProperty(ref _addCountNow, value);
                }
            }
        }

        public string BrandId { get; internal set; }
        public string OemName { get; internal set; }

        private readonly string _brandId;
        private bool _isDanteInstalled;
        private int _addOnDbugStartup;
        protected IVirtualDeviceConfigurationSessionProvider _sessionProvider;
        private int _addCountNow;

        /// <summary>
        /// A null sessionInfo leaves Dante off, startup at 0 and no stored brand, so session
        /// updates fall back to BrandId. The count starts at 1 to match the non-debug value.
        /// </summary>
        protected VirtualDeviceInfoBase(IVirtualDeviceConfigurationState sessionInfo, IVirtualDeviceConfigurationSessionProvider provider)
        {            
            if (sessionInfo != null)
            {
                _isDanteInstalled = sessionInfo.IsDanteSelected;
                _addOnDbugStartup = sessionInfo.AddOnDbugStartup;
                _brandId = sessionInfo.BrandId;
            }

            _addCountNow = 1;
            _sessionProvider = provider;
        }
    }
}
