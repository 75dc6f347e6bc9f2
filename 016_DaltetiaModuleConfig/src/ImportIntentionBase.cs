/*
 * Empty abstract base whose derived types carry no data, only their type.
 */
namespace Daltetia.ModuleConfig {
	public abstract class ImportIntentionBase { }
}
