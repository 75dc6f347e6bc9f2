namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
internal sealed class ExplorerViewModel {}
