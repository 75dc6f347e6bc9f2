using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// The attachments of a preset in Position order. Any change to an attachment, or a new note,
    /// marks the set altered.
    /// </summary>
    public sealed class AttachmentsViewModel : BindableBase
    {
        private bool _isAltered;

        public AttachmentsViewModel(IEnumerable<AttachmentViewModelBase> items, IProvisionalAttachmentsRecoveryProvider recoveryProvider)
        {
            RecoveryProvider = recoveryProvider;
            Items = new ObservableCollection<AttachmentViewModelBase>(items);
            Items.ToList().ForEach(i => i.PropertyChanged += Item_PropertyChanged);
        }

        public IProvisionalAttachmentsRecoveryProvider RecoveryProvider { get; }

        public ObservableCollection<AttachmentViewModelBase> Items { get; }

        public bool IsAltered
        {
            get => _isAltered;
            set => SetProperty(ref _isAltered, value);
        }

        /// <summary>
        /// Creates a provisional note and appends it after the existing attachments.
        /// </summary>
        public void AddNote()
        {
            var note = RecoveryProvider.CreateNote();
            var vm = new PresetNoteAttachmentViewModel((IProvisionalPresetAttachmentInfo)note)
            {
                Position = Items.Count
            };
            vm.PropertyChanged += Item_PropertyChanged;
            Items.Add(vm);
            IsAltered = true;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) => IsAltered = true;
    }
}
