/*
 * Asynchronous callback that saves to the given file name and returns a Task.
 */
namespace Daltetia.Host.Infrastructure;

using System.Threading.Tasks;

public delegate Task SaveFileDelegate(string fileName);
