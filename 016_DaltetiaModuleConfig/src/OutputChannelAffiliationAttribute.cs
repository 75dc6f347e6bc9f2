/*
 * Output-side twin of the input attribute: it accepts only EntityBase or a derived type and throws
 * otherwise, with one per property.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using Daltetia.Data;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class OutputChannelAffiliationAttribute : Attribute {
		public OutputChannelAffiliationAttribute(Type entityType) {
			if (!typeof(EntityBase).IsAssignableFrom(entityType)) throw new InvalidOperationException();
			this.EntityType = entityType;
		}

		public Type EntityType { get; }
	}
}
