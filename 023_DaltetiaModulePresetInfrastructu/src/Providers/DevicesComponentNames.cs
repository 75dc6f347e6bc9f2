/*
 * Keeps a list of component names together with a list of device handles and an integer hash code,
 * all handed in by the caller; nothing here computes the hash. The device list can be swapped
 * whole through Devices or edited one handle at a time, and the add and remove methods keep each
 * handle in the list at most once.
 */
using System.Collections.Generic;
using System.Linq;
using Daltetia.IO;


namespace Daltetia.ModulePreset.Infrastructure.Providers
{
    public sealed class DevicesComponentNames
    {
        private List<string> _componentNames = new List<string>();
        private List<IDevice> _devices;
        private int _hashCode;

        #region constructor_

        /// <summary>
        /// Stores the passed list references themselves, so later changes made through the caller's
        /// lists show up here; the empty list from the field initializer is replaced.
        /// </summary>
        public DevicesComponentNames(List<string> componentNames, List<IDevice> devices, int hashCode)
        {
            this._componentNames = componentNames;
            this._devices = devices;
            this._hashCode = hashCode;
        }

        #endregion constructor_

        #region properties

        public List<IDevice> Devices
        {
            get => this._devices;
            set => this._devices = value;
        }
        public List<string> ComponentNames
        {
            get
            {
                return this._componentNames;
            }
            private set
            {
                this._componentNames = value;
            }
        }

        public int HashCode
        {
            get
            {
                return this._hashCode;
            }

            private set
            {
                this._hashCode = value;
            }
        }
        #endregion properties

        /// <summary>
        /// Contains uses the list's equality check for IDevice, so adding a handle already present
        /// does nothing; _devices must be non-null or this throws.
        /// </summary>
        public void AddDeviceHandle(IDevice device)
        {
            if (!this._devices.Contains(device))
            {
                this._devices.Add(device);
            }
        }

        public void RemoveDeviceHandle(IDevice device)
        {
            if (this._devices.Contains(device))
            {
                this._devices.Remove(device);
            }
        }
    }
}
