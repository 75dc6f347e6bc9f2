/*
 * Answers whether an entity at a given hide level and OEM id is concealed.
 */
namespace Daltetia.Security
{
    public interface IIsConcealedProvider
    {
        bool IsConcealed(int entityHideLevel, string oemId);
    }
}
