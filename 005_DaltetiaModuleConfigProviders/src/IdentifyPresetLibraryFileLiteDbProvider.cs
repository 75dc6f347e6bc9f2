/*
 * Identifies a preset library file by opening it as a LiteDB database and checking which library
 * info collections exist. Only the user collection means a user library, and only the master
 * collection means a master library. Both or neither give Unknown. The database and its factory
 * export are disposed before returning.
 */
using System.ComponentModel.Composition;
using LiteDB;
using Daltetia.Database;

namespace Daltetia.ModuleConfig.Providers
{

    [Export( typeof( IIdentifyPresetLibraryFileProvider ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    internal sealed class IdentifyPresetLibraryFileLiteDbProvider : IIdentifyPresetLibraryFileProvider
    {

        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
       
        [ImportingConstructor]
        public IdentifyPresetLibraryFileLiteDbProvider( ExportFactory<ISecureLiteDatabaseProvider> dbFactory )
        {
            _dbFactory = dbFactory;
        }

        public PresetLibraryFileIdentity Identify( string path )
        {
            using ( var factory = this._dbFactory.CreateExport() )
            {
                using (ILiteDatabase db = factory.Value.Open( path ) )
                {
                    bool userLib = db.CollectionExists( Properties.Resources.UserLibraryInfo );
                    bool masterLib = db.CollectionExists( Properties.Resources.MasterLibraryInfo );
                    // When both collections are present or both are absent, the kind cannot be
                    // decided, so the result is Unknown.
                    if ( userLib == masterLib ) return PresetLibraryFileIdentity.Unknown;
                    return userLib ? PresetLibraryFileIdentity.UserLibrary : PresetLibraryFileIdentity.MasterLibrary;

                }

            }
        }
    }
}
