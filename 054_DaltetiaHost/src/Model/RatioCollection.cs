/*
 * Fixed list of scale choices, each a factor keyed to its percent label.
 */
using System.Collections.Generic;

namespace Daltetia.Host.Model
{
    public sealed class RatioCollection : List<KeyValuePair<double, string>>
    {
        #region Constructors

        /// <summary>
        /// Entries are added in ascending order from 0.5 to 1.5, so a bound list shows 50% first;
        /// picking "125%" yields the key 1.25.
        /// </summary>
        public RatioCollection()
        {
            this.Add(new KeyValuePair<double, string>(0.5, "50%"));
            this.Add(new KeyValuePair<double, string>(0.75, "75%"));
            this.Add(new KeyValuePair<double, string>(1, "100%"));
            this.Add(new KeyValuePair<double, string>(1.25, "125%"));
            this.Add(new KeyValuePair<double, string>(1.5, "150%"));
        }

        #endregion
    }
}
