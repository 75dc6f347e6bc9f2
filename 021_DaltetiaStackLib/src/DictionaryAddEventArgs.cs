/*
 * Carries the network node that was added to a dictionary.
 */
using System;

namespace Daltetia.StackLib
{
	public sealed class DictionaryAddEventArgs : EventArgs
	{
		public cNetNode Node { get; internal set; }
	}
}
