/*
 * Pairs an object and method number with an unsigned period and a method data type.
 */
namespace Daltetia.Data
{
   public interface IPeriodicAssignment
   {
      uint ObjectNumber { get; }
      uint MethodNumber { get; }
      uint Period { get; }
      uint MethodDataType { get; }
   }
}
