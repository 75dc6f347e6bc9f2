/*
 * Executes a manuscript asynchronously, reporting through Progress; the awaited result is
 * disposable.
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
