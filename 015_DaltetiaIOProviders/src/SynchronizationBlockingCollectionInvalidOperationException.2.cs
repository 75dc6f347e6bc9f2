/*
 * An exception with a fixed resource message that wraps the exception that caused it.
 */
using System;

namespace Daltetia.IO.Providers
{
    public class SynchronizationBlockingCollectionInvalidOperationException : Exception
    {
        public SynchronizationBlockingCollectionInvalidOperationException(Exception e)
            : base(Daltetia.IO.Providers.Properties.Resources.ExMsg5, e)
        {
        }
    }
}
