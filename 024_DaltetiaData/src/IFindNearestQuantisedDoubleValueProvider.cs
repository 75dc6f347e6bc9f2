/*
 * Maps an arbitrary double to a quantised value carrying both an index and a value.
 */
namespace Daltetia.Data
{
   public interface IFindNearestQuantisedDoubleValueProvider
   {
      IQuantisedDoubleValue Parse(double value);
   }
}
