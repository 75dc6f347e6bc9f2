/*
 * Signature that takes a hide level and OEM brand id and reports an int and a bool through a
 * callback.
 */
using System;

namespace Daltetia.Security
{
    internal delegate void HideEvalWithUpdateDelegate(int entityHideLevel, string oemBrandId, Action<int, bool> update);
}
