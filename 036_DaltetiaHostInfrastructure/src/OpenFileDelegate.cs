/*
 * Asynchronous callback that opens one file by name and returns a Task.
 */
namespace Daltetia.Host.Infrastructure;

using System.Threading.Tasks;

public delegate Task OpenFileDelegate(string fileName);
