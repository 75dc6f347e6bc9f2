/*
 * Turns a SecureString into an ordinary string.
 */
using System.Security;

namespace Daltetia.Security
{
    public interface ISecureStringToStringConverter
    {
        string Parse(SecureString value);
    }
}
