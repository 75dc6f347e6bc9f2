using System;

namespace Daltetia.Database
{
    /// <summary>
    /// Progress report of a database format upgrade: the stage, the file it works on, and for a
    /// completed stage the time it took. TimeStamp is the local time the report was made.
    /// </summary>
    public class UpgradeStepInfo
    {
        public UpgradeStepInfo(UpgradeStep step, string filename)
            : this(step, filename, null, TimeSpan.Zero)
        {
        }

        public UpgradeStepInfo(UpgradeStep step, string filename, string description)
            : this(step, filename, description, TimeSpan.Zero)
        {
        }

        public UpgradeStepInfo(UpgradeStep step, string filename, string description, TimeSpan duration)
        {
            Step = step;
            Filename = filename;
            Description = description;
            Duration = duration;
            TimeStamp = DateTime.Now;
        }

        public UpgradeStep Step { get; }

        public string Filename { get; }

        /// <summary>
        /// A label for the file being worked on, such as "Working copy of ...".
        /// </summary>
        public string Description { get; }

        public TimeSpan Duration { get; }

        public DateTime TimeStamp { get; }
    }
}
