namespace Daltetia.Database
{
    /// <summary>
    /// Opens, creates and rebuilds LiteDB files that are encrypted with the application's
    /// database password. Implemented by SecureLiteDatabaseProvider_v5_0_14.
    /// </summary>
    public interface ISecureLiteDatabaseProvider
    {
        /// <summary>
        /// Opens an existing file; throws FileNotFoundException when it is missing,
        /// <see cref="FormatException"/> when it is not encrypted and
        /// <see cref="RepositoryNotSupportedException"/> when it is not a repository.
        /// </summary>
        LiteDB.ILiteDatabase Open(string filePath);

        /// <summary>
        /// Opens the file when it holds data, else creates a new database there.
        /// </summary>
        LiteDB.ILiteDatabase OpenCreate(string filePath);

        /// <summary>
        /// Creates a new database; an existing file is refused.
        /// </summary>
        LiteDB.ILiteDatabase Create(string filePath);

        /// <summary>
        /// Rebuilds the database, keeping it encrypted with the application's password.
        /// </summary>
        void Rebuild(LiteDB.ILiteDatabase db);
    }
}
