using System;

namespace Daltetia.ModuleConfig;

/// <summary>
/// Represents a connection to a preset library.
/// </summary>
public interface IDriveModulePresetLibraryConnection
{
    Guid LibraryId { get; }
    string Info { get; }
    string FilePath { get; }
    /// <summary>
    /// Changes alongside Ready and NotReady. Read it after subscribing, because a change made
    /// before subscribing raises nothing for the new handler.
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Raised to indicate it has become <see cref="IsReady" />.
    /// </summary>
    event EventHandler Ready;

    /// <summary>
    /// Raised to indicate it is no longer <see cref="IsReady" />.
    /// </summary>
    event EventHandler NotReady;

    /// <summary>
    /// Make a copy of the library using the given file.
    /// </summary>
    /// <param name="destFileName">The name of the file to copy.</param>
    void CopyTo(string destFileName);
}
