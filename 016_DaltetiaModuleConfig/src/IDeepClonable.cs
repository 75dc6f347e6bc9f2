/*
 * Internal contract that returns a NodeBase copy under a given parent Folder and creation time.
 */
using System;

namespace Daltetia.ModuleConfig
{
    internal interface IDeepClonable
    {
        NodeBase DeepClone(Folder parent, DateTime creationTime);
    }
}
