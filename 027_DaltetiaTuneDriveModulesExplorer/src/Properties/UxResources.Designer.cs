namespace Daltetia.TuneDriveModules.Explorer.Module.Properties {
  /// <summary>
  ///   A strongly-typed resource class, for looking up localized strings, etc.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal class UxResources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal UxResources() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
      get {
        if (object.ReferenceEquals(resourceMan, null)) {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daltetia.TuneDriveModules.Explorer.Module.Properties.UxResources", typeof(UxResources).Assembly);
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
    ///   Looks up a localized string similar to {0} members: {1} online, {2} offline, {3} dormant.
    /// </summary>
    internal static string MembersBadgeTooltip {
      get {
        return ResourceManager.GetString("MembersBadgeTooltip", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to This channel is the last member of the group. Removing it resets the group. Do you want to continue?.
    /// </summary>
    internal static string RemoveLastMemberResetDlgContent {
      get {
        return ResourceManager.GetString("RemoveLastMemberResetDlgContent", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Remove last member.
    /// </summary>
    internal static string RemoveLastMemberResetDlgHeading {
      get {
        return ResourceManager.GetString("RemoveLastMemberResetDlgHeading", resourceCulture);
      }
    }
  }
}
