/*
 * Reports whether an asynchronous connect attempt finished with success.
 */
namespace Almevio.NET
{
    public interface ICompletionCallback
    {
        void Complete(bool sucess);
    }
}
