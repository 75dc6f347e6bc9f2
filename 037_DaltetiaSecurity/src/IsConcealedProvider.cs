/*
 * Exposes through MEF the same concealment rule as the factory's evaluator: the matching account
 * sees everything at hide level 1 and sees entities below its level when that level is above 1;
 * otherwise, entity levels above 0 are concealed.
 */
namespace Daltetia.Security
{
    using System.ComponentModel.Composition;

    [Export(typeof(IIsConcealedProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class IsConcealedProvider : IIsConcealedProvider
    {
        public bool IsConcealed(int entityHideLevel, string oemId)
        {
            if (CurrentUserSecuityPrincipal.HideLevel == 1 && oemId == CurrentUserSecuityPrincipal.AccountId)
            {
                return false;
            }
            else if (CurrentUserSecuityPrincipal.HideLevel > 1 && oemId == CurrentUserSecuityPrincipal.AccountId)
            {
                return entityHideLevel >= CurrentUserSecuityPrincipal.HideLevel;
            }

            return entityHideLevel > 0;
        }
    }
}
