/*
 * Picks a name that is not already taken. It returns the required name itself if that is free,
 * otherwise the required name followed by the first free number in parentheses, starting at 2.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(ObjectNamingStrategyProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ObjectNamingStrategyProvider
    {
        public string NextName(IEnumerable<string> prohibitedNames, string requiredName)
        {
            var targetPrefixLength = requiredName.Length;
            // Only taken names that begin with the required name, compared ordinally and
            // case-sensitively, can collide.
            var list = prohibitedNames.Where(i => i.Length >= targetPrefixLength && i.Substring(0, targetPrefixLength) == requiredName).Select(i => i).ToList();
            if (!list.Contains(requiredName)) return requiredName;

            // For example, with "Mix" and "Mix (2)" taken, "Mix (2)" fails and "Mix (3)" is
            // returned.
            var cnt = 2;
            while (true)
            {
                var alternate = string.Format("{0} ({1})", requiredName, cnt++);
                if (!list.Contains(alternate))
                {
                    return alternate;
                }
            }
        }
    }
}
