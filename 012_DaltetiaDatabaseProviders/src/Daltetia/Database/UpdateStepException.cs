using System;

namespace Daltetia.Database
{
    /// <summary>
    /// Thrown by a start-up update step that failed, so that the steps run so far can be rolled
    /// back.
    /// </summary>
    public class UpdateStepException : Exception
    {
        public UpdateStepException(string message)
            : base(message)
        {
        }

        public UpdateStepException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
