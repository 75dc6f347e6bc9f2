/*
 * Fills the given entities, signalling the outcome through either Completed, which carries the
 * items, or TimedOut.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
	public interface IRefreshEntitiesProvider
	{
		event EventHandler<SynchronizationCompletedEventArgs> Completed;

		event EventHandler<EventArgs> TimedOut;

		void Fill(IEnumerable<EntityBase> item);
	}
}
