/*
 * Clipboard transfer object for input-channel EQ, adding flattened curve states to the base data.
 * The parameterless constructor starts FlattenedStates as an empty list, while the other
 * constructor leaves it null.
 */
using System;
using Daltetia.IO;
using Daltetia.Data;
using System.Collections.Generic;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Serializable]
    public sealed class InputEqClipboardData : EqClipboardDataTransferObjectBase
    {
        public List<CurveFlatStateClipboardTransferObject> FlattenedStates
        {
            get;
            set;
        }

        public InputEqClipboardData(IDeviceInfo deviceInfo, IReadOnlyList<EntityGroupBase> parameters) : base(deviceInfo, parameters)
        {
        }

        public InputEqClipboardData()
        {
            FlattenedStates = new List<CurveFlatStateClipboardTransferObject>();
        }
    }
}
