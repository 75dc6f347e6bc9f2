/*
 * Resolves the current user's name by trying the Windows identity name first and then
 * Environment.UserName; a failure or an empty result at either step falls through, ending at
 * "unknown.user". NonShared gives each import its own instance.
 */
namespace Daltetia.ModuleConfig.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using System.Security.Principal;

    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class WindowsIdentityInfo
    {

        public string UserName
        {
            get
            {
                try
                {
                    var id = WindowsIdentity.GetCurrent().Name;
                    if (string.IsNullOrEmpty(id) == false) return id;
                }
                catch
                {
                }
                try
                {
                    var id = Environment.UserName;
                    if (string.IsNullOrEmpty(id) == false) return id;
                }
                catch
                {
                }
                return "unknown.user";
            }
        }
    }
}
