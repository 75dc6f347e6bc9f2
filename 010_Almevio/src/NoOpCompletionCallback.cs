/*
 * Completion callback that ignores the result; the retrying Connect overload passes it.
 */
using Almevio.NET;

namespace Almevio
{
    internal class NoOpCompletionCallback : ICompletionCallback
    {
        public void Complete(bool sucess)
        {
        }
    }
}
