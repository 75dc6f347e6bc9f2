using System;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Text in a message that cannot be sent (an invalid UTF character such as 0xC2); SendToLink
    /// logs its message and drops the message.
    /// </summary>
    public sealed class TextValidationException : Exception
    {
    }
}
