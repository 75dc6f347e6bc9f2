/*
 * LiteDB document for a user library's identity and creation details; `ReadOnly` is the stored
 * flag that `SetReadOnly` updates.
 */
using System;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers {
  [Serializable()]
  public sealed class UserLibraryInfoLiteDb 
  {
	[BsonId]
	public Int32 Id { get; set; }
	public String UserName { get; set; }
	public Guid RepositoryId { get; set; }
	public String MachineName { get; set; }
	public DateTime CreatedOn { get; set; }
	public Boolean ReadOnly { get; set; }
  }

  
}
