/*
 * LiteDB document shapes for a library's version information and upgrade log. A version record
 * holds a version number, beta flag, repository id and creation details. An upgrade log holds a
 * list of from/to version steps with who applied them, where and when. The constructors create the
 * nested creation-info object and the empty item list, so new instances never start with those set
 * to null.
 */
using System;
using System.Collections.Generic;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers {
  [Serializable()]
  public sealed class LibraryInfoLiteDb {
	[BsonId]
	public Int32 Id { get; set; }
	public Int32 VersionNumber { get; set; }
	public Boolean IsBeta { get; set; }
	public Guid RepositoryId { get; set; }
	public LibraryNacentInfo NacentInfo { get; set; }

	public LibraryInfoLiteDb() 
	{
	  NacentInfo = new LibraryNacentInfo();
	}
  }

  public sealed class UpgradeHistory
  {
	[BsonId]
	public Int32 Id { get; set; }
	public List<DatabaseUpgradeHistoryItem> Items { get; set; }

	public UpgradeHistory()
	{
		Items = new List<DatabaseUpgradeHistoryItem>();
	}
  }

  public sealed class DatabaseUpgradeHistoryItem
  {
	public DateTime AppliedOn { get; set; }
	public Int32 FromVersion { get; set; }
	public Int32 ToVersion { get; set; }
	public String UserName { get; set; }
	public String MachineName { get; set; }
	public String Notes { get; set; }
  }

  public sealed class LibraryNacentInfo 
  {
	public String UserName { get; set; }
	public String MachineName { get; set; }
	public DateTime CreatedOn { get; set; }
  }
}
