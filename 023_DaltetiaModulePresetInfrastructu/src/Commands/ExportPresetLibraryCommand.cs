/*
 * Exports either a whole preset library (a RootFolder target) or one folder (a Folder target) to a
 * .lpr file by queueing a background task. Setting Target hooks the target root provider's Ready
 * and NotReady events, so CanExecute tracks both provider readiness and whether the target can be
 * exported. Subclasses implement Execute and call Export with an open library connection and a
 * destination path. Export gets a task from an export factory, initializes it with a
 * PostBuildAction and enqueues it on the shared BackgroundTasksViewModel. Dispose unhooks the
 * provider events.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

using Prism.Events;

using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.Commands;

public abstract class ExportPresetLibraryCommand : ICommand, IDisposable
{
	/// <summary>
	/// Starts true, but every Target assignment overwrites it: false for null, otherwise the
	/// provider's current IsReady.
	/// </summary>
	private bool _isReady = true;
	private readonly IEventAggregator _eva;
	/// <summary>
	/// Goes through SafeGuiInvoker, so the IsReady change and the CanExecuteChanged it raises are
	/// both routed through that invoker.
	/// </summary>
	private void Provider_NotReady(object? sender, EventArgs e) =>
		SafeGuiInvoker.TryInvoke(
			() => IsReady = false,
			true);

	private void Provider_Ready(object? sender, EventArgs e)
	{
		SafeGuiInvoker.TryInvoke(
			() =>
			{
				IsReady = true;
			},
			true);
	}

	public event EventHandler? CanExecuteChanged;

	/// <summary>
	/// Both conditions are needed: a ready provider, and a target that is a RootFolder or a Folder.
	/// </summary>
	public bool CanExecute(object? parameter) =>
		_isReady && _isExportable;

	public abstract void Execute(object? parameter);

	protected ExportPresetLibraryCommand(
		ExportFactory<IExportPresetLibraryFolderTask> exportPresetLibFolderFactory,
		ExportFactory<IExportPresetLibraryTask> exportPresetLibFactory,
		BackgroundTasksViewModel tasks,
		IEventAggregator eva)
	{
		_eva = eva;
		_tasks = tasks;
		_exportPresetLibFolderFactory = exportPresetLibFolderFactory;
		_exportPresetLibFactory = exportPresetLibFactory;
	}

	private NodeBase? _target;

	private bool _isExportable;

	public NodeBase? Target
	{
		get => _target;
		set
		{
			// Unhooks the previous target's provider first, so that provider's events can no
			// longer change IsReady for the new target.
			if (_target is not null)
			{
				_target.Root.Provider.Ready -= Provider_Ready;
				_target.Root.Provider.NotReady -= Provider_NotReady;
			}

			// With no target, both flags are cleared, so CanExecute returns false.
			if (value is null)
			{
				_target = null;
				_isExportable = false;
				_isReady = false;
			}
			else
			{
				_target = value;
				_isExportable = value is RootFolder || value is Folder;
				// Removing the handlers before adding them stops a double subscription when a node
				// from the same root, or the same node, is assigned again.
				value.Root.Provider.Ready -= Provider_Ready;
				value.Root.Provider.NotReady -= Provider_NotReady;
				value.Root.Provider.Ready += Provider_Ready;
				value.Root.Provider.NotReady += Provider_NotReady;
				// Sets the field rather than IsReady, so the single CanExecuteChanged below covers
				// both flag changes.
				_isReady = value.Root.Provider.IsReady;
			}

			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// For a root named Main this gives "Main (exported preset library).lpr". Any other target,
	/// including null, gets the generic name.
	/// </summary>
	public string DefaultFileName =>
		Target switch
		{
			RootFolder rf => $"{rf.Name} (exported preset library).lpr",
			Folder f => $"{f.Name} (exported folder preset library).lpr",
			_ => "exported library.lpr"
		};

	public bool IsReady
	{
		get => _isReady;
		set
		{
			if (_isReady == value) return;
			_isReady = value;
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	private bool _isDisposed;
	private readonly BackgroundTasksViewModel _tasks;
	private readonly ExportFactory<IExportPresetLibraryFolderTask> _exportPresetLibFolderFactory;
	private readonly ExportFactory<IExportPresetLibraryTask> _exportPresetLibFactory;

	protected async Task Export(IDriveModulePresetLibraryConnection library, string targetFile)
	{
		// File.Create creates the destination, or truncates it if it exists, and closes it at
		// once. The file then exists and is empty before any task is queued.
		using (File.Create(targetFile))
		{
		}

		// If Target is neither a RootFolder nor a Folder, no task is queued and only the empty
		// file remains.
		switch (Target)
		{
			case RootFolder rf:
			{
				// The lifetime context is not disposed here. CleanUp in the post-build action
				// disposes it, so the task value stays alive while it is queued.
				var ltc = _exportPresetLibFactory.CreateExport();
				var pba = new PostBuildAction
				{
					TargetFile = targetFile,
					CleanUp = () => ltc.Dispose(),
					Notify = () =>
					{
						var fileInfo = new FileInfo(targetFile);
						_eva
							.GetEvent<PresetLibraryExportNotificationEvent>()
							.Publish(new PresetLibraryExportNotificationInfo(rf, fileInfo));
					}
				};
				ltc.Value.Initialize(
					title: $"Exporting {rf.Name}",
					initialSummary: $"Exporting entire preset library",
					sourceLibrary: library,
					pba
				);
				// The cast throws InvalidCastException if the task value does not implement
				// ISequentialBackgroundTask.
				_tasks.Enqueue((ISequentialBackgroundTask)ltc.Value);
				break;
			}
			case Folder f:
			{
				var ltc = _exportPresetLibFolderFactory.CreateExport();
				var pba = new PostBuildAction
				{
					TargetFile = targetFile,
					CleanUp = () => ltc.Dispose(),
					Notify = () =>
					{
						var fileInfo = new FileInfo(targetFile);
						_eva
							.GetEvent<PresetLibraryFolderExportNotificationEvent>()
							.Publish(new PresetLibraryFolderExportNotificationInfo(f, fileInfo));
					}
				};
				ltc.Value.Initialize(
					title: $"Exporting folder {f.Name}",
					initialSummary: $"Exporting a folder from preset library {f.Root.Name}",
					targetNode: f,
					sourceLibrary: library,
					pba
				);
				_tasks.Enqueue((ISequentialBackgroundTask)ltc.Value);
				break;
			}
		}
	}

	/// <summary>
	/// Only the first call does any work, because _isDisposed guards every later call.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!_isDisposed)
		{
			if (disposing)
			{
				if (_target is not null)
				{
					_target.Root.Provider.Ready -= Provider_Ready;
					_target.Root.Provider.NotReady -= Provider_NotReady;
				}
			}

			_isDisposed = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Runs in a fixed order: copy, notify, clean up. If CopyTo throws, Notify and CleanUp do not
	/// run. overwrite is needed because Export has already created the destination file.
	/// </summary>
	private sealed class PostBuildAction : IExportPresetLibraryPostBuildProvider
	{
		public Action? CleanUp { get; set; }
		public Action? Notify { get; set; }
		public string? TargetFile { get; set; }
		public void Execute(object? client, FileInfo workingFile)
		{
			workingFile.CopyTo(TargetFile!, overwrite: true);
			Notify!();
			CleanUp!();
		}
	}
}
