/*
 * Data-free ImportIntentionBase subtype; the type alone carries meaning.
 */
namespace Daltetia.ModuleConfig {
	public sealed class InstallAsLibraryTarget : ImportIntentionBase { }
}
