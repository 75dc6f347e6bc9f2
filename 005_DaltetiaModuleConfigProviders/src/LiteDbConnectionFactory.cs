/*
 * Opens a LiteDB database from a path or file, reporting failure through the return value and a
 * callback instead of throwing.
 */
using System;
using System.IO;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
	sealed class LiteDbConnectionFactory
	{
		public bool TryOpen(string filePath, out LiteDatabase db, Action<Exception> exception)
		{
			try
			{
				db = new LiteDatabase(filePath);
				return true;
			}
			catch (Exception ex)
			{
				// The callback gets the exception before db is set to null.
				exception(ex);
				db = null;
				return false;
			}
		}

		public bool TryOpen(FileInfo file, out LiteDatabase db, Action<Exception> exception)
		{
			return TryOpen(file.FullName, out db, exception);
		}
	}
}
