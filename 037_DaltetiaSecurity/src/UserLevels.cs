namespace Daltetia.Security
{
    /// <summary>
    /// 0 means unrestricted, since hide evaluation ignores levels of 0 or below. 1 is the level set
    /// for OEM sessions.
    /// </summary>
    internal sealed class UserLevels
    {
        /// <summary>
        /// Sin restricción
        /// </summary>
        public const int UserLevel = 0;
        /// <summary>
        /// Identifica que la sesión se ha iniciado con acceso "PowerUser".
        /// </summary>
        public const int OemLevel = 1;
    }
}
