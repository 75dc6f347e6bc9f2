using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Daltetia.Data.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var manager = new ResourceManager("Daltetia.Data.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CannotFindCorrectiveQuantizedValuesExMsg
        {
            get { return ResourceManager.GetString("CannotFindCorrectiveQuantizedValuesExMsg", resourceCulture); }
        }

        internal static string EntityGrpFilterFacNameExpected
        {
            get { return ResourceManager.GetString("EntityGrpFilterFacNameExpected", resourceCulture); }
        }

        internal static string QuantisedAllineateProviderPolicyExpected
        {
            get { return ResourceManager.GetString("QuantisedAllineateProviderPolicyExpected", resourceCulture); }
        }
    }
}
