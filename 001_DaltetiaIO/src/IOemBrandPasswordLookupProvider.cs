namespace Daltetia.IO
{
    /// <summary>
    /// Defines a lookup service which retrieves the password associated with
    /// the OEM identifier, specified as a parameter. This service is part of
    /// an economy to redeploy the OEM password used to encrypt parameters
    /// contained in device archives.
    /// 
    /// Please note: The password to use for a given OEM is inferred from the
    ///              state and presence of files with the PasswordBearer.<oem-id>
    ///              file type. 
    /// </summary>
    public interface IOemBrandPasswordLookupProvider
    {
        /// <summary>
        /// Retrieves the device password for the specified OEM.
        /// </summary>
        /// <param name="oemBrandId">
        /// The OEM that the password is needed for.
        /// </param>
        /// <returns>
        /// The OEM's password with a preceding zero character if the oem is acceptable.
        /// This string will be empty if the OEM is unacceptable.
        /// </returns>
        string GetPassword(string oemBrandId);
    }
}
