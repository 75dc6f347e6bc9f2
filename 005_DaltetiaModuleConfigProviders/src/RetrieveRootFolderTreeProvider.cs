using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel.Composition;
using Daltetia.Xml;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>Responsible for retrieving folder tree for pre-sets.</summary>
	internal sealed class RetrieveRootFolderTreeProvider
	{
		/// <summary>Retrieve folder tree from the persistence store.</summary>
		public RootFolder Fetch(LiteDbConnection connection)
		{
			var collDoc		= connection.Db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			RootFolderLiteDb match	= collDoc.FindById(1); // Retrieve the only record there is.
			if (match == null)
			{
				var err = new DriveModuleLibraryException(Resources.FolderStructureDocMissing);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}

			return Deserialize(match);
		}

		/// <summary>Retrieve user library info from the persistence store.</summary>
		public UserLibraryInfoLiteDb FetchUserInfo(LiteDbConnection connection)
		{
			var collDoc		  = connection.Db.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo);
			var match		  = collDoc.FindById(1); // Retrieve the only record there is.
			if (match == null)
			{
				var err = new DriveModuleLibraryException(Resources.UserLibraryInfoDocMissing);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}
			return match;
		}

		/// <summary>Retrieve master library info from the persistence store.</summary>
		public MasterLibraryInfoLiteDb FetchMasterInfo(LiteDbConnection connection)
		{
			var collDoc		  = connection.Db.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo);
			var match		  = collDoc.FindById(1); // Retrieve the only record there is.
			if (match == null)
			{
				var err = new DriveModuleLibraryException(Resources.MasterLibraryInfoDocMissing);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}
			return match;
		}

		/// <summary>Retrieve folder tree from the persistence store.</summary>
		public RootFolder Fetch(ILiteDatabase connection)
		{
			var collDoc		= connection.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			RootFolderLiteDb match	= collDoc.FindById(1); // Retrieve the only record there is.
			return Deserialize(match);
		}

		/// <summary>Retrieve user library info from the persistence store.</summary>
		public UserLibraryInfoLiteDb FetchUserInfo(ILiteDatabase connection)
		{
			var collDoc		  = connection.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo);
			var match		  = collDoc.FindById(1); // Retrieve the only record there is.
			return match;
		}

		/// <summary>Retrieve master library info from the persistence store.</summary>
		public MasterLibraryInfoLiteDb FetchMasterInfo(ILiteDatabase connection)
		{
			var collDoc		  = connection.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo);
			var match		  = collDoc.FindById(1); // Retrieve the only record there is.
			return match;
		}


		/// <summary>Deserialize document.</summary>
		public RootFolder Deserialize(RootFolderLiteDb match)
		{
			var formatter = new BinaryFormatter { Binder = new FolderTreeBinder() };
			using (MemoryStream memoryStream = new MemoryStream(match.Folders))
			{
				var folders = (RootFolder) formatter.Deserialize(memoryStream);
				var linker	= new NodeLinkerProvider();
				linker.Parse(folders);
				return folders;
			}
		}

		/// <summary>
		/// Binds only the types a stored folder tree holds; any other type makes Deserialize throw.
		/// The assembly version is not compared, so trees written by other builds still read.
		/// </summary>
		internal sealed class FolderTreeBinder : SerializationBinder
		{
			private static readonly Type[] Allowed = {
				typeof(RootFolder), typeof(Folder), typeof(DriveModulePresetInfo), typeof(NodeBase), typeof(NodeBase[]), typeof(List<NodeBase>)
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				return Allowed.FirstOrDefault(t => WithoutVersion(t.FullName) == WithoutVersion(typeName))
					?? throw new SerializationException("Unexpected type in the folder tree: " + typeName);
			}

			private static string WithoutVersion(string typeName) => Regex.Replace(typeName, @", Version=[^\]]*", string.Empty);
		}
	}
}
