using Daltetia.Security;

namespace Daltetia.ModulePreset.Infrastructure.Providers;

internal sealed class HideIfAtLeast1SubjectIsHiddenPolicyProvider
{
	internal const int OemLevel = 1;

	/// <summary>
	/// Returns true only if no level hides; an empty hideLevels returns true.
	/// </summary>
	public bool Parse(string oemId, params int[] hideLevels)
	{
		foreach (var hideLevel in hideLevels)
		{
			// An OEM-level user skips any level when the subject belongs to their own account.
			if (CurrentUserSecuityPrincipal.HideLevel == OemLevel && oemId == CurrentUserSecuityPrincipal.AccountId) continue;

			if (CurrentUserSecuityPrincipal.HideLevel > OemLevel && oemId == CurrentUserSecuityPrincipal.AccountId)
			{
				// For a higher user level on their own account, any level above the user's level
				// hides; a level at or below it does not.
				if (hideLevel > CurrentUserSecuityPrincipal.HideLevel) return false;
				continue;
			}

			if (hideLevel > 0) return false;
		}

		return true;
	}
}
