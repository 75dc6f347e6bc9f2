/*
 * Puts a reference to TargetFolder on the clipboard. The folder's slash-separated path inside its
 * library and the library's file path are wrapped in a FolderCopySource, serialised with
 * BinaryFormatter and stored as a byte array under the "BinaryData" format. Any exception is
 * published as an InsertExceptionEvent instead of propagating.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(CopyFolderCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyFolderCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        private Folder _targetFolder;
        public event EventHandler CanExecuteChanged;

        [ImportingConstructor]
        public CopyFolderCommand(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Always enabled; Execute returns early when the target is null.
        /// </summary>
        public bool CanExecute(object parameter) => true;
        public Folder TargetFolder
        {
            get => _targetFolder;
            set
            {
                _targetFolder = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public void Execute(object parameter)
        {
            if (TargetFolder == null)
                return;
            try
            {
                var path = GetPath(TargetFolder);
                var data = new FolderCopySource
                {
                    Path = path,
                    Location = TargetFolder.Root.Provider.FilePath,
                    IncludeRoot = true
                };

                using (var memory = new MemoryStream())
                {
                    var binary = new BinaryFormatter();
                    binary.Serialize(memory, data);
                    // The clipboard holds the serialised bytes, so a reader has to fetch the byte
                    // array and deserialise it.
                    Clipboard.SetData("BinaryData", memory.ToArray());
                }
            }
            catch (Exception ex)
            {
                var insertExceptionEvent = _eventAggregator?.GetEvent<InsertExceptionEvent>();
                insertExceptionEvent?.Publish(new LogExceptionInfo { Exception = ex, Details = $"{nameof(CopyFolderCommand)} copying folder '{TargetFolder?.Name}' to the clipboard", Title = ex.Message });
            }
        }

        /// <summary>
        /// Builds the path recursively and leaves out the root. For example, Root &gt; A &gt; B
        /// gives "A/B"; the root itself, or a folder without a parent, gives an empty string.
        /// </summary>
        private string GetPath(Folder folder)
        {
            if (folder.Parent == null || folder == folder.Root)
                return string.Empty;

            var parent = GetPath(folder.Parent);

            // The empty-parent check keeps folders directly under the root from getting a leading
            // slash.
            return string.IsNullOrWhiteSpace(parent) ? folder.Name : parent + "/" + folder.Name;
        }
    }
}
