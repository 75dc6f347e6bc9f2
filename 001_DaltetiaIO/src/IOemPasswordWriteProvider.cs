namespace Daltetia.IO
{
    /// <summary>
    /// Defines a provider that writes the given password into the
    /// given device.
    /// </summary>
    public interface IOemPasswordWriteProvider
    {
        /// <summary>
        /// Request to write the new OEM password to the supplied device.
        /// </summary>
        /// <param name="connection">the target device to be written with new password.</param>
        /// <param name="password">the password</param>
        void Write(IConnection connection, string password);
    }
}
