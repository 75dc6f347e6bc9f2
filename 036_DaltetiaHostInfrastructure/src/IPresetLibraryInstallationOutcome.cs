/*
 * Read-only record of a preset library install: its result, source file, root folder, and start
 * and completion times; subtracting StartedOn from CompletedOn gives the duration.
 */
using System;
using System.IO;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure;

public interface IPresetLibraryInstallationOutcome {
    InstallLibraryResult Outcome { get; }
    FileInfo Source { get; }
    RootFolder RootFolder { get; }
    DateTime StartedOn { get; }
    DateTime CompletedOn { get; }
}
