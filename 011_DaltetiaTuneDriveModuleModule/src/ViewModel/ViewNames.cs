using System;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Contract names of the views this module exports for region navigation.
    /// </summary>
    internal static class ViewNames
    {
        public const string Workspace = "Tune.Module.Workspace";
        public const string Toolbar = "Tune.Module.Toolbar";
        public const string MenuBarCanvasCommands = "Tune.MenuBar.Canvas.Commands";
        public const string NothingSelected = "Tune.Module.NothingSelected";

        public static readonly Uri NothingSelectedUri = new Uri(NothingSelected, UriKind.Relative);
    }
}
