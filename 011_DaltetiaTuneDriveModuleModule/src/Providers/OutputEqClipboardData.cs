/*
 * Clipboard transfer object for output-channel EQ, carrying flattened curve states and all-pass
 * states on top of the base data. Neither constructor creates these lists, so both stay null until
 * assigned.
 */
using System;
using Daltetia.IO;
using Daltetia.Data;
using System.Collections.Generic;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Serializable]
    public sealed class OutputEqClipboardData : EqClipboardDataTransferObjectBase
    {
        public List<CurveFlatStateClipboardTransferObject> FlattenedStates
        {
            get;
            set;
        }

        public List<AllPassStateClipboardTransferObject> AllPassStates
        {
            get;
            set;
        }
               

        public OutputEqClipboardData(IDeviceInfo deviceInfo, IReadOnlyList<EntityGroupBase> parameters) : base(deviceInfo, parameters)
        {
        }

        public OutputEqClipboardData()
        {
        }
    }
}
