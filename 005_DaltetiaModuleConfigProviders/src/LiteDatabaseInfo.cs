/*
 * Gives yes/no checks about the collections of a LiteDB database passed in at construction, each
 * keyed by a generic type.
 */
using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
	public class LiteDatabaseInfo
	{
		LiteDatabase _db;

		public bool IsRecordCount<TCollectionType>(int expectedRecordCount)
		{
			var collection = _db.GetCollection<TCollectionType>();
			return collection.Count() == expectedRecordCount;
		}

		public bool HasCollection<TCollectionType>()
		{
			// Looks up the short type name, without namespace.
			return _db.CollectionExists(typeof(TCollectionType).Name);
		}

		public LiteDatabaseInfo(LiteDatabase db)
		{
			_db = db;
		}
	}
}
