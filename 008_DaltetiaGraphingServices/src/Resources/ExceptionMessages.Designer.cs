namespace Daltetia.Graphing.Services.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ExceptionMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionMessages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daltetia.Graphing.Services.Resources.ExceptionMessages", typeof(ExceptionMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CollectionMustContainFreqsGreaterThanStartFreq {
            get {
                return ResourceManager.GetString("CollectionMustContainFreqsGreaterThanStartFreq", resourceCulture);
            }
        }
        
        internal static string DuplicateFrequencyPointsNotAllowed {
            get {
                return ResourceManager.GetString("DuplicateFrequencyPointsNotAllowed", resourceCulture);
            }
        }
        
        internal static string FrequencyCollectionMissing {
            get {
                return ResourceManager.GetString("FrequencyCollectionMissing", resourceCulture);
            }
        }
        
        internal static string GreaterThanValue {
            get {
                return ResourceManager.GetString("GreaterThanValue", resourceCulture);
            }
        }
        
        internal static string NegativeFrequenciesNotPermittedInCollection {
            get {
                return ResourceManager.GetString("NegativeFrequenciesNotPermittedInCollection", resourceCulture);
            }
        }
        
        internal static string NegativeFrequencyNotPermitted {
            get {
                return ResourceManager.GetString("NegativeFrequencyNotPermitted", resourceCulture);
            }
        }
        
        internal static string OneItemExpectedInFrequencyCollection {
            get {
                return ResourceManager.GetString("OneItemExpectedInFrequencyCollection", resourceCulture);
            }
        }
        
        internal static string StartFreqMustBeLessThanEndFreq {
            get {
                return ResourceManager.GetString("StartFreqMustBeLessThanEndFreq", resourceCulture);
            }
        }
    }
}
