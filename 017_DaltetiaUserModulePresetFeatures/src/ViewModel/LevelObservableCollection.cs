using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The open levels of the library browser, outermost first. The Remove methods take the given
    /// levels out of the collection and then hand them to the callback, which releases them.
    /// </summary>
    internal sealed class LevelObservableCollection : ObservableCollection<LevelItemViewModelBase>
    {
        /// <summary>
        /// Removes the level and every level after it.
        /// </summary>
        public void RemoveLevel(LevelItemViewModelBase level, Action<List<LevelItemViewModelBase>> removed)
        {
            var index = IndexOf(level);
            if (index < 0) return;
            RemoveFrom(index, removed);
        }

        /// <summary>
        /// Removes every level after the given one; the given level stays.
        /// </summary>
        public void RemoveLevelsAfter(LevelItemViewModelBase level, Action<List<LevelItemViewModelBase>> removed)
        {
            var index = IndexOf(level);
            if (index < 0) return;
            RemoveFrom(index + 1, removed);
        }

        /// <summary>
        /// Removes every level after the first level of type T; nothing when there is none.
        /// </summary>
        public void RemoveLevelsAfter<T>(Action<List<LevelItemViewModelBase>> removed) where T : LevelItemViewModelBase
        {
            var level = this.OfType<T>().FirstOrDefault();
            if (level == null) return;
            RemoveLevelsAfter(level, removed);
        }

        private void RemoveFrom(int index, Action<List<LevelItemViewModelBase>> removed)
        {
            var removedLevels = this.Skip(index).ToList();
            for (var i = Count - 1; i >= index; i--)
            {
                RemoveAt(i);
            }
            removed?.Invoke(removedLevels);
        }
    }
}
