/*
 * Serializable record of a creation time, an account id and name, and an integer HideLevel.
 */
using System;

namespace Daltetia.IO.File.Providers
{
    [Serializable]
    public class CreatedByUserInfo
    {
        public DateTime CreatedOn { get; set; }
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        public int HideLevel { get; set; }
    }
}
