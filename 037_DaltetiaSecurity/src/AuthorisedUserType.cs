/*
 * Lists the kinds of authorised user, numbered from zero for default users.
 */
namespace Daltetia.Security
{
  public enum AuthorisedUserType
  {
    DefaultUser = 0,
    Oem = 1,
    Contractor = 2
  }
}
