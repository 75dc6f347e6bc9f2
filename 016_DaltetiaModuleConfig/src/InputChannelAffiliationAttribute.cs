/*
 * Tags a property with the entity type it belongs to on the input side. The constructor throws
 * unless that type is EntityBase or derives from it, and only one such attribute is allowed per
 * property.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using Daltetia.Data;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class InputChannelAffiliationAttribute : Attribute {
		public InputChannelAffiliationAttribute(Type entityType) {
			if (!typeof(EntityBase).IsAssignableFrom(entityType)) throw new InvalidOperationException();
			this.EntityType = entityType;
		}

		public Type EntityType { get; }
	}
}
