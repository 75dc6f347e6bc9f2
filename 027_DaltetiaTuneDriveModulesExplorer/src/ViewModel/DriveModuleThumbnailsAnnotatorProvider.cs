namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
internal sealed class DriveModuleThumbnailsAnnotatorProvider { public void Annotate(DriveModuleViewModelBase vm){} }
