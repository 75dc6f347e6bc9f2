using System;
using LiteDB;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// One database file of a session: the data a session file database gives and takes back,
    /// tagged with its usage.
    /// </summary>
    public class SessionDatabaseInformation
    {
        public string Name { get; set; }
        public object Data { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastEdited { get; set; }

        /// <summary>
        /// The usage's member name, stored under "Usage". Kept as text so an entry saved by a build
        /// with other usages still loads.
        /// </summary>
        [BsonField("Usage")]
        public string UsageName { get; set; }

        /// <summary>
        /// The usage; an entry whose name this build does not define reads as the default.
        /// </summary>
        [BsonIgnore]
        public SessionDatabaseUsage Usage
        {
            get => TryGetUsage(out var usage) ? usage : default(SessionDatabaseUsage);
            set => UsageName = value.ToString();
        }

        /// <summary>
        /// False when the usage name is not a member of this build's SessionDatabaseUsage.
        /// </summary>
        public bool TryGetUsage(out SessionDatabaseUsage usage)
        {
            if (UsageName != null && Enum.IsDefined(typeof(SessionDatabaseUsage), UsageName))
            {
                usage = (SessionDatabaseUsage)Enum.Parse(typeof(SessionDatabaseUsage), UsageName);
                return true;
            }
            usage = default(SessionDatabaseUsage);
            return false;
        }
    }
}
