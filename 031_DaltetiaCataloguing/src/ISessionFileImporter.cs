namespace Daltetia.Cataloguing
{
    /// <summary>
    /// Provides session file importing
    /// </summary>
    public interface ISessionFileImporter
    {
        /// <summary>
        /// Imports a session file to the specified file path
        /// </summary>
        /// <param name="importFilePath">The file path to import the file from</param>
        void Import(string importFilePath);
    }
}
