/*
 * Tracks the order in which drive modules were visited, with the most recent one at the end of the
 * list, and HasSelection reports that last one. The constructor hooks the virtual observer's
 * ModuleRemoved event so that removed modules leave the history.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    [Export]
    internal sealed class SelectionHistory {

        private readonly List<DriveModule> _history;

        public bool HasSelection(out DriveModule vm) {

            // On an empty history, vm gets the default value and the method returns false.
            vm = _history.LastOrDefault();
            return _history.Any();
        }

        [ImportingConstructor]
        public SelectionHistory(DriveModulesObserverProvider observer) {
            _history = new List<DriveModule>();
            observer.Virtual.ModuleRemoved += (s, e) => {
                var module = _history.FirstOrDefault(i => i == e.Module);
                if (module != null) _history.Remove(module);
            };
        }

        public void Visit(DriveModule vm) {

            // Example with A,B,C: Visit(D) gives A,B,C,D; Visit(A) finds index 0 and gives B,C,A;
            // Visit(C) with C already last changes nothing. Each module appears at most once.
            int index = _history.IndexOf(vm);

            if (index == -1) {
                _history.Add(vm);
                return;
            }
            
            if (index == _history.Count - 1) return;

            var last = _history[index];
            _history.RemoveAt(index);
            _history.Add(last);

        }

    }
}
