/*
 * Within Daltetia.ModuleConfig, the unqualified name resolves to this type rather than the System
 * exception.
 */
using System;

namespace Daltetia.ModuleConfig;

public sealed class UnauthorizedAccessException : Exception
{
    public UnauthorizedAccessException(string message) : base(message)
    {
    }
}
