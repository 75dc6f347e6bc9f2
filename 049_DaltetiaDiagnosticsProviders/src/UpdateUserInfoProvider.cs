using System;
using System.Diagnostics;
using LiteDB;

namespace Daltetia.Diagnostics.Providers
{
    /// <summary>
    /// Writes the running process and the user who started it into the log database, keyed by the
    /// process id.
    /// </summary>
    internal sealed class UpdateUserInfoProvider
    {
        public void Execute(ILiteDatabase db)
        {
            using (var process = Process.GetCurrentProcess())
            {
                db.GetCollection<UserSessionInfo>().Upsert(new UserSessionInfo
                {
                    Id = process.Id,
                    UserName = Environment.UserName,
                    UserDomainName = Environment.UserDomainName,
                    SessionStartedOn = process.StartTime
                });
            }
        }
    }
}
