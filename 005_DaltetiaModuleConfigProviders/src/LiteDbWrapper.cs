/*
 * Stores a path and opens a new LiteDB database on every Open call.
 */
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
	sealed class LiteDbWrapper
	{
		string _filePath;

		public LiteDatabase Open()
		{
			return new LiteDatabase(_filePath);
		}

		public LiteDbWrapper(string filePath)
		{
			_filePath = filePath;
		}
	}
}
