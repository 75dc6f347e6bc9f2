/*
 * Names a model and interface number pair together with free-text remarks.
 */
namespace Daltetia.Data
{
   public interface IInterfaceInfo
   {
      int InterfaceNumber { get; }
      int ModelNumber { get; }
      string Remarks { get; }
   }
}
