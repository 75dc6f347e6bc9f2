/*
 * Pairs an integer index with a TimeSpan time point.
 */
using System;

namespace Daltetia.Data
{
   public interface ITimeSeriesItem
   {
      int Index { get; }
      TimeSpan Time { get; }
   }
}
