using System;
using System.Diagnostics;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>Persisted record holding the serialized folder tree for pre-sets.</summary>
	[Serializable]
	[DebuggerDisplay("Key={" + nameof(Id) + "}")]
	public sealed class RootFolderLiteDb
	{
		/// <summary>
		/// The main folder tree record always uses Id 1.
		/// </summary>
		[BsonId]
		public int	  Id { set; get; }
		public DateTime UpdatedOn   { set; get; }
		/// <summary>
		/// BinaryFormatter output of a RootFolder.
		/// </summary>
		public byte[]	 Folders   { set; get; }
	}
}
