/*
 * Serves as both a command and a drag-and-drop target, exported so that each importer gets its own
 * instance. DragEnter lets the preset-library drop-effect provider set the drag's effects, then
 * runs ExecuteAction when the result is Move. Execute runs ExecuteAction every time, so the caller
 * must assign it before either path can fire.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using log4net;
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.Host.ViewModel;

[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DropPresetsViewsCommand : System.Windows.Input.ICommand, IDropTarget
{
    readonly IDropPayloadDragOverEffectsProvider _dropEffect;
    public Action ExecuteAction;

    [ImportingConstructor]
    internal DropPresetsViewsCommand(Infrastructure.Providers.DefaultDropListEffectsProviders defaultDropListEffectsProviders)
    {
        _dropEffect = defaultDropListEffectsProviders.PresetLibrariesFiles;

    }

    internal DropPresetsViewsCommand() { }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
        return true;
    }


    public void DragEnter(IDropInfo dropInfo)
    {
        _dropEffect.Apply(dropInfo);

        // Any effect other than Move leaves the action unrun, and DragOver, DragLeave and Drop do
        // nothing at all.
        if (dropInfo.Effects == DragDropEffects.Move)
        {
            ExecuteAction();
        }
    }

    public void DragLeave(IDropInfo dropInfo)
    {
    }

    public void DragOver(IDropInfo dropInfo)
    {
    }

    public void Drop(IDropInfo dropInfo)
    {
    }

    public void Execute(object parameter)
    {
        ExecuteAction();
    }
}
