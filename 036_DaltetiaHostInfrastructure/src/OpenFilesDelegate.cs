/*
 * Asynchronous callback that opens a list of files by name and returns a Task.
 */
namespace Daltetia.Host.Infrastructure;

using System.Collections.Generic;
using System.Threading.Tasks;

public delegate Task OpenFilesDelegate(List<string> fileNames);
