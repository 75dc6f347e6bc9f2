/*
 * Returns the current Windows identity name, then `Environment.UserName`. Failures and empty
 * values are skipped, and the final fallback is "unknown.user". `NonShared` gives each import its
 * own instance.
 */
using System;
using System.Security.Principal;
using System.ComponentModel.Composition;

namespace Daltetia.ModuleConfig.Providers {
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  sealed class WindowsIdentityInfo {
	public String UserName {
	  get {

		try {
		  var wi = WindowsIdentity.GetCurrent();
		  var un = wi.Name;
		  if (!String.IsNullOrEmpty(un)) {
				return un;
		  }
		} catch {
		}

		try {
		  var un = Environment.UserName;
		  if (!String.IsNullOrEmpty(un)) {
				return un;
		  }
		} catch {
		}

		return "unknown.user";
	  }
	}
  }
}
