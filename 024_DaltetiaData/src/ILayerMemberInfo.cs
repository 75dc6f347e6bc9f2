/*
 * Identifies a layer member by its object number and method number.
 */
namespace Daltetia.Data
{
   public interface ILayerMemberInfo
   {
      uint ObjectNumber { get; }
      uint MethodNumber { get; }
   }
}
