/*
 * Walks a preset tree depth-first from a given node, calling the supplied actions on each folder
 * before its children and on each preset as it is reached. Visit handles both kinds of node,
 * VisitFolders only folders, and VisitPresets only presets. Recursion follows Folder._subItems
 * directly, using one stack frame per tree level.
 */
using Daltetia.ModuleConfig;
using System;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	// pre-order = root --> children
	internal sealed class PreOrderTreeVisitorProvider
	{
		/// <summary>
		/// Example: for a root holding folder A (with preset p) followed by preset q, the calls are
		/// folder(root), folder(A), preset(p), preset(q).
		/// </summary>
		private void walk(NodeBase node, Action<Folder> folderAction, Action<DriveModulePresetInfo> presetAction)
		{
			if (node is DriveModulePresetInfo nodeDriveModulePresetInfo)
			{
				presetAction(nodeDriveModulePresetInfo);
			}
			if (node is Folder folder)
			{
				folderAction(folder);
				foreach (var sub in folder._subItems)
				{
					walk(sub, folderAction, presetAction);
				}
			}
		}

		/// <summary>
		/// Preset nodes are skipped and never descended into; only folders recurse.
		/// </summary>
		private void walkFolders(NodeBase node, Action<Folder> folderAction)
		{
			if (node is DriveModulePresetInfo nodeDriveModulePresetInfo)
			{
			}
			else if (node is Folder folder)
			{
				folderAction(folder);
				foreach (var sub in folder._subItems)
				{
					walkFolders(sub, folderAction);
				}
			}
		}
		/// <summary>
		/// Folders are walked but get no callback; only their preset descendants reach
		/// presetAction.
		/// </summary>
		private void walkPresets(NodeBase node, Action<DriveModulePresetInfo> presetAction)
		{
			if (node is DriveModulePresetInfo nodeDriveModulePresetInfo)
			{
				presetAction(nodeDriveModulePresetInfo);
			}
			if (node is Folder folder)
			{
				foreach (var sub in folder._subItems)
				{
					walkPresets(sub, presetAction);
				}
			}
		}

		public void Visit(NodeBase node, Action<Folder> folderAction, Action<DriveModulePresetInfo> presetAction)
		{
			walk(node, folderAction, presetAction);
		}

		public void VisitFolders(NodeBase node, Action<Folder> folderAction)
		{
			walkFolders(node, folderAction);
		}

		public void VisitPresets(NodeBase node, Action<DriveModulePresetInfo> presetAction)
		{
			walkPresets(node, presetAction);
		}

	}
}
