/*
 * Keeps drive modules in order of most recent visit, so the last entry is the current selection.
 * Visit adds a new module or moves an existing one to the end. Entries are pruned when
 * observer.Virtual raises ModuleRemoved.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

[Export]
internal sealed class SelectionHistory
{
    private readonly List<DriveModule> _history;

    /// <summary>
    /// On an empty history, vm is null and the result is false.
    /// </summary>
    public bool HasSelection(out DriveModule vm)
    {
        vm = _history.LastOrDefault();
        return _history.Any();
    }

    [ImportingConstructor]
    public SelectionHistory(DriveModulesObserverProvider observer)
    {
        _history = new List<DriveModule>();
        observer.Virtual.ModuleRemoved += (s, e) =>
        {
            var existing = _history.FirstOrDefault(i => i == e.Module);
            if (existing is not null) _history.Remove(existing);
        };
    }

    public void Visit(DriveModule vm)
    {
        var index = _history.IndexOf(vm);

        if (index == -1)
        {
            _history.Add(vm);
        }
        else
        {
            // Visiting the module that is already last leaves the order unchanged.
            if (index == _history.Count - 1)
                return;
            var item = _history[index];

            // For [A, B, C], Visit(A) gives [B, C, A].
            _history.RemoveAt(index);
            _history.Add(item);
        }
    }
}
