/*
 * Marks a property with a type derived from Daltetia.Data.EntityBase, and checks that type when
 * the attribute is built.
 */
using System;

namespace Daltetia.Oem.ModuleConfig
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class InputChannelAffiliationAttribute : Attribute
	{
		public InputChannelAffiliationAttribute(Type entityType)
		{
			// A null type or one not derived from EntityBase fails IsAssignableFrom, so the
			// constructor throws InvalidOperationException.
			if (!typeof (Daltetia.Data.EntityBase).IsAssignableFrom(entityType)) throw new InvalidOperationException();
			EntityType = entityType;
		}

		public Type EntityType { get; private set; }
	}
}
