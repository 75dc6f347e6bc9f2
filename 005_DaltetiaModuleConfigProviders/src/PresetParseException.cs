/*
 * An exception type for preset parsing errors, with an optional inner cause.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
  public sealed class PresetParseException : Exception
  {
    public PresetParseException(string message) : base(message)
		{
		}
    public PresetParseException(string message, Exception inner) : base(message, inner)
		{
		}
  }
}
