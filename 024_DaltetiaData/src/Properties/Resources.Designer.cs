namespace Daltetia.Data.Properties
{
  /// <summary>
  /// A strongly-typed resource class for looking up localized strings
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCode]
  internal class Resources
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources()
    {
    }

    /// <summary>
    /// Returns the cached ResourceManager instance used by this class
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          var temp = new global::System.Resources.ResourceManager("Daltetia.Data.Properties.Resources", typeof(Resources).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    /// <summary>
    /// Overrides the current thread's CurrentUICulture property for all
    /// resource lookups using this strongly typed resource class
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }

    internal static string CannotFindCorrectiveQuantizedValuesExMsg
    {
      get
      {
        return ResourceManager.GetString("CannotFindCorrectiveQuantizedValuesExMsg", resourceCulture);
      }
    }

    internal static string EntityGrpFilterFacNameExpected
    {
      get
      {
        return ResourceManager.GetString("EntityGrpFilterFacNameExpected", resourceCulture);
      }
    }

    internal static string QuantisedAllineateProviderPolicyExpected
    {
      get
      {
        return ResourceManager.GetString("QuantisedAllineateProviderPolicyExpected", resourceCulture);
      }
    }
  }
}
