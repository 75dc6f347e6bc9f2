/*
 * Serializable abstract base for archive index entries keyed by ResourceKey.
 */
using System;

namespace Daltetia.IO.File.Providers;

[Serializable]
public abstract class ArchiveResourceIndexItemBase
{
	public string ResourceKey { get; set; }
}
