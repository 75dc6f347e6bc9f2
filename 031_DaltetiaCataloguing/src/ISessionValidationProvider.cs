using System.Collections.Generic;
using System.Threading.Tasks;
using Daltetia.Host.Infrastructure.Comparison;
using Daltetia.IO;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// A provider for retrieving session validation positioning values for a single device
    /// </summary>
    public interface ISessionValidationProvider
    {
        /// <summary>
        /// Validates the specified session device asynchronously
        /// </summary>
        /// <param name="sessionDevice">The session device containing entities to compare in the session file</param>
        /// <param name="device">The physical device containing positioning values to compare against the session</param>
        /// <param name="progressCallback">A value indicating the validation progress of the operation</param>
        Task<EntityComparisonResult> ValidateAsync(SessionDevice sessionDevice, IDevice device, System.Action<double> progressCallback, SessionValidationOptions options);

        /// <summary>
        /// Validates the specified session device asynchronously
        /// </summary>
        /// <param name="sessionDevice">The session device containing entities to compare in the session file</param>
        /// <param name="device">The physical device containing positioning values to compare against the session</param>
        /// <param name="progressCallback">A value indicating the validation progress of the operation</param>
        /// <param name="maxRetries">The maximum number of times to retry validation</param>
        Task<EntityComparisonResult> ValidateWithRetryAsync(SessionDevice sessionDevice, IDevice device, System.Action<double> progressCallback, System.Action<int, int> retryCallback, SessionValidationOptions options, int maxRetries = 3);

        /// <summary>
        /// Gets the altered entities between the session device and device
        /// </summary>
        /// <param name="sessionDevice">The session device containing entities to compare in the session file</param>
        /// <param name="device">The physical device containing positioning values to compare against the session</param>
        /// <returns>The collection of session entities altered from the device</returns>
        IReadOnlyList<SessionEntityValue> GetAlteredEntities(SessionDevice sessionDevice, IDevice device, SessionValidationOptions options);
    }
}
