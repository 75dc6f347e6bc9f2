/*
 * Serializable abstract base giving each resource index entry a string key.
 */
using System;

namespace Daltetia.Cataloguing.Providers
{
    [Serializable]
    public abstract class ArchiveResourceIndexItemBase
    {
        public string ResourceKey { get; set; }
    }
}
