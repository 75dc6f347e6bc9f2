/*
 * Wraps another exception under a fixed resource message, keeping it as the InnerException.
 */
using System;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    public class SynchronizationBlockingCollectionInvalidOperationException : Exception
    {
        public SynchronizationBlockingCollectionInvalidOperationException(Exception e) : base(Resources.ExMsg5, e) { }            
            
    }
}
