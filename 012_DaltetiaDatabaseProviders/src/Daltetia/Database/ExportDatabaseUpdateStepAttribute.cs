using System;
using System.ComponentModel.Composition;

namespace Daltetia.Database
{
    /// <summary>
    /// Exports a class as an <see cref="IDatabaseUpdateStepProvider"/>, with its step number, the
    /// database it works on and a description as MEF metadata. The step number is what the update
    /// log records.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportDatabaseUpdateStepAttribute : ExportAttribute
    {
        public ExportDatabaseUpdateStepAttribute(int step, TargetRepository targetRepository, string description)
            : base(typeof(IDatabaseUpdateStepProvider))
        {
            Step = step;
            TargetRepository = targetRepository;
            Description = description;
        }

        public int Step { get; }

        public TargetRepository TargetRepository { get; }

        public string Description { get; }
    }
}
