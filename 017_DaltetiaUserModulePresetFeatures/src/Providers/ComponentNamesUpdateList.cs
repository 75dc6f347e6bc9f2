/*
 * Carries one group of devices whose component names differ from the expected ones, for the OEM
 * component-name drop-down. In UpdateOutputDspNames, SlotNumbers, CurrentNames and CorrectNames
 * are filled in step, so the same index describes one slot. AllCorrectNames holds the full
 * expected list.
 */
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    internal sealed class ComponentNamesUpdateList
    {
        private List<int> _slotNumbers;
        private List<string> _currentNames;
        private List<string> _correctNames;
        private List<string> _allCorrectNames;
        private List<IDevice> _devices;

        internal ComponentNamesUpdateList(List<int> slotNumbers, List<string> currentNames, List<string> correctNames, List<string> allCorrectNames, List<IDevice>  devices)
        {
            _slotNumbers = slotNumbers;
            _currentNames = currentNames;
            _correctNames = correctNames;
            _allCorrectNames = allCorrectNames;
            _devices = devices;
        }
        public List<int> SlotNumbers
        {
            get => _slotNumbers;

            set => _slotNumbers = value;
        }

        public List<string> CurrentNames
        {
            get => _currentNames;

            set => _currentNames = value;
        }

        public List<string> CorrectNames
        {
            get => _correctNames;

            set => _correctNames = value;
        }

        public List<string> AllCorrectNames
        {
            get => _allCorrectNames;
            set => _allCorrectNames = value;
        }

        /// <summary>
        /// ComponentNameManager passes in the group's live device list, not a copy.
        /// </summary>
        public List<IDevice> Devices
        {
            get => _devices;

            set => _devices = value;
        }
    }
}
