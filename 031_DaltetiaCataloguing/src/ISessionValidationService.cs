using Daltetia.IO;
using Daltetia.Host.Infrastructure.Comparison;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Service for validating SessionDevice entities against real device hardware state
    /// </summary>
    public interface ISessionValidationService
    {
        /// <summary>
        /// Validates a session device against its physical device by comparing saved entity values
        /// with current device values obtained from HID reports.
        /// </summary>
        /// <param name="sessionDevice">The session device containing saved state</param>
        /// <param name="device">The physical IDevice instance to validate against</param>
        /// <param name="progressCallback">Optional callback to report progress (0.0 to 1.0)</param>
        /// <param name="options">Validation options controlling which properties to compare</param>
        /// <returns>Comparison result with detailed information about discrepancies</returns>
        Task<EntityComparisonResult> ValidateAsync(
            SessionDevice sessionDevice, 
            IDevice device,
            Action<double> progressCallback,
            SessionValidationOptions options);
        
        /// <summary>
        /// Validates a session device with automatic retry logic for unreliable comparisons
        /// </summary>
        /// <param name="sessionDevice">The session device containing saved state</param>
        /// <param name="device">The physical IDevice instance to validate against</param>
        /// <param name="progressCallback">Optional callback to report progress (0.0 to 1.0)</param>
        /// <param name="retryCallback">Optional callback invoked before each retry attempt with (currentRetry, maxRetries)</param>
        /// <param name="options">Validation options controlling which properties to compare</param>
        /// <param name="maxRetries">Maximum number of retry attempts (default: 3)</param>
        /// <returns>Comparison result with detailed information about discrepancies</returns>
        Task<EntityComparisonResult> ValidateWithRetryAsync(
            SessionDevice sessionDevice, 
            IDevice device,
            Action<double> progressCallback,
            Action<int, int> retryCallback,
            SessionValidationOptions options,
            int maxRetries = 3);
        
        /// <summary>
        /// Synchronous inspection: Get list of altered/changed entities by comparing SessionDevice
        /// baseline against current device state. No UI prompts, purely returns differences found.
        /// </summary>
        /// <param name="sessionDevice">The saved session device state (baseline)</param>
        /// <param name="device">The current device instance to compare against</param>
        /// <param name="options">Validation options (which properties to compare)</param>
        /// <returns>List of entities that have changed since session save</returns>
        IReadOnlyList<SessionEntityValue> GetAlteredEntities(
            SessionDevice sessionDevice,
            IDevice device,
            SessionValidationOptions options);
    }
}
