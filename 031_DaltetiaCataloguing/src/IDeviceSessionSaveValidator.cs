using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Validates whether devices being saved into a session are within fully supported
    /// limits.
    /// </summary>
    public interface IDeviceSessionSaveValidator
    {
        /// <summary>
        /// Returns a result describing whether all the given devices are within supported limits
        /// before a save.
        /// </summary>
        DeviceSessionSaveValidationResult Validate(IEnumerable<IDevice> devices);
    }
}
