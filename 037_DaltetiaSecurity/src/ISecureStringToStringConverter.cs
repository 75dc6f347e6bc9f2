/*
 * Converts a SecureString into an ordinary string through a single Parse method.
 */
namespace Daltetia.Security
{
  using System.Security;

  public interface ISecureStringToStringConverter
  {
    string Parse(SecureString value);
  }
}
