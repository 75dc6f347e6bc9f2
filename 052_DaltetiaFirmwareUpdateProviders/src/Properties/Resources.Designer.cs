namespace Daltetia.Firmware.Update.Providers.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daltetia.Firmware.Update.Providers.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot find BootVer.txt on the device..
        /// </summary>
        internal static string CannotFindBootVerOnDevice {
            get {
                return ResourceManager.GetString("CannotFindBootVerOnDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot find matching firmware for the model..
        /// </summary>
        internal static string CannotFindMatchingFirmwareForModel {
            get {
                return ResourceManager.GetString("CannotFindMatchingFirmwareForModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exception occurred reading firmware file {0}..
        /// </summary>
        internal static string ExceptionOccuredReadingFirmwareFile {
            get {
                return ResourceManager.GetString("ExceptionOccuredReadingFirmwareFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exception thrown attempting to read firmware file {1} ({0})..
        /// </summary>
        internal static string ExceptionThrownAttemptingToReadFirmwareFile {
            get {
                return ResourceManager.GetString("ExceptionThrownAttemptingToReadFirmwareFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch and validate bootloader info of device {1} at {0}..
        /// </summary>
        internal static string FetchAndValidateBootloaderInfoEventTitle {
            get {
                return ResourceManager.GetString("FetchAndValidateBootloaderInfoEventTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File or resource not found: {0}..
        /// </summary>
        internal static string FileOrResourceNotFound {
            get {
                return ResourceManager.GetString("FileOrResourceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected file {0} is not valid..
        /// </summary>
        internal static string SelectedFileNotValid {
            get {
                return ResourceManager.GetString("SelectedFileNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected file {0} is not valid: the main image was not found..
        /// </summary>
        internal static string SelectedFileNotValidMainImageWasNotFound {
            get {
                return ResourceManager.GetString("SelectedFileNotValidMainImageWasNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to read file {0}..
        /// </summary>
        internal static string UnableToReadFile {
            get {
                return ResourceManager.GetString("UnableToReadFile", resourceCulture);
            }
        }
    }
}
