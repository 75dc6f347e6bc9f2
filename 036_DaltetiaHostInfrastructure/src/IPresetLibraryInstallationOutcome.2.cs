/*
 * Contract reporting a library installation's result, its source file, the resulting root folder,
 * and its start and completion times.
 */
namespace Daltetia.Host.Infrastructure;

using System;
using System.IO;
using Daltetia.ModuleConfig;

public interface IPresetLibraryInstallationOutcome
{
    InstallLibraryResult Outcome { get; }
    FileInfo Source { get; }
    RootFolder RootFolder { get; }
    DateTime StartedOn { get; }
    DateTime CompletedOn { get; }
}
