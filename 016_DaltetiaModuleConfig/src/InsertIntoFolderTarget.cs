/*
 * Data-free ImportIntentionBase subtype; its type is its only content.
 */
namespace Daltetia.ModuleConfig {
	public sealed class InsertIntoFolderTarget : ImportIntentionBase { }
}
