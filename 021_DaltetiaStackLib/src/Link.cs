/*
 * Turns protected transmit-queue counters into a progress value that rises toward 100 percent as
 * the queue empties from its deepest point.
 */
namespace Daltetia.StackLib
{
    public abstract class Link
    {
        protected const int MAX_TX_QUEUE_DEPTH = 1;
        protected int _nTxQDeepest = 0;
        protected int _nTxQDepth = 0;      
 
        public int Progress
        {
            get
            {
                int nPerCent = 100;
                if (_nTxQDeepest > MAX_TX_QUEUE_DEPTH)
                {
                    if (_nTxQDeepest > _nTxQDepth)
                    {
                        // Example: deepest 5 and depth 3 give 100*(5-3-1)/(5-1) = 25, and depth 0
                        // gives 100. A result of 0 is raised to 1.
                        nPerCent = (100 * (_nTxQDeepest - _nTxQDepth - MAX_TX_QUEUE_DEPTH)) / (_nTxQDeepest - MAX_TX_QUEUE_DEPTH);
                        if (nPerCent < 1)
                        {
                            nPerCent = 1;
                        }
                        else if (nPerCent > 100)
                        {
                            nPerCent = 100;
                        }
                    }
                }
                else
                {
                    // If the queue never grew past one entry, this returns the negated current
                    // depth instead of a percentage.
                    return -_nTxQDepth;
                }
                return nPerCent;
            }
        }

    } // end Link
}
