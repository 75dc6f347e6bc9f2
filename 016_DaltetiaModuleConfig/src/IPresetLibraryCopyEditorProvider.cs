/*
 * Runs a copy edit from a manuscript asynchronously and raises Progress events; the awaited result
 * is an IDisposable.
 */
using System;
using System.Threading.Tasks;

namespace Daltetia.ModuleConfig
{
    public interface IPresetLibraryCopyEditorProvider
    {
        event EventHandler<ProgressEventArgs> Progress;
        Task<IDisposable> Execute(IPresetLibraryManuscript manuscript);
    }
}
