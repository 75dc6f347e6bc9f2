/*
 * Serializable archive index record with an integer Id; the constructor starts Items as an empty
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using LiteDB;

namespace Daltetia.IO.File.Providers;

[Serializable]
public sealed class ArchiveResourceIndexLiteDb
{
	public int Id { get; set; }

	public Collection<ArchiveResourceIndexItemBase> Items { get; set; }

	public ArchiveResourceIndexLiteDb() => Items = new Collection<ArchiveResourceIndexItemBase>();
}
