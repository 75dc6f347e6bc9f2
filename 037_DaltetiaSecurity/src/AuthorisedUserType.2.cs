/*
 * Lists three kinds of authorised user, with DefaultUser first at value zero.
 */
namespace Daltetia.Security
{
    public enum AuthorisedUserType
    {
        DefaultUser,
        Oem,
        Contractor
    }
}
