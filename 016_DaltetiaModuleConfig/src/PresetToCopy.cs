/*
 * Wraps a cloned preset while it is copied. It stays invalid until Actualize gives it a positive
 * id. Name and SlotNumber read and write straight through to the clone, and SourceId keeps the id
 * the clone had on arrival.
 */
using System;
using Daltetia.ModuleConfig.Properties;

namespace Daltetia.ModuleConfig;

public sealed class PresetToCopy
{
    public override string ToString()
    {
        // An invalid copy prints a warning, its name, output count and a read-only marker instead
        // of the preset's own text.
        return IsValid
            ? _clonedPreset.ToString()
            : $"WARNING: NOT ACTUALISED: {_clonedPreset.Name} {_clonedPreset.OutputCount}-way {(_clonedPreset.IsLocked ? "read-only" : string.Empty)}";
    }

    private readonly DriveModulePresetInfo _presetInfo;
    private readonly int _newId;
    private readonly DriveModulePresetInfo _clonedPreset;

    public string Name
    {
        get => _clonedPreset.Name;
        set => _clonedPreset.Name = value;
    }

    public int SlotNumber
    {
        get => _clonedPreset.SlotNumber;
        set => _clonedPreset.SlotNumber = value;
    }

    public int SourceId { get; }

    public bool IsValid { get; private set; }

    /// <summary>
    /// Only ids of 1 or more are accepted. For example, 0 throws, while 7 writes 7 into the clone's
    /// id and marks the copy valid.
    /// </summary>
    public void Actualize(int presetId)
    {
        if (presetId <= 0)
            throw new ArgumentOutOfRangeException(nameof(presetId),
                Resources.ValueGreaterThanZeroExpectedExMsg);

        _clonedPreset._id = presetId;
        IsValid = true;
    }

    public PresetToCopy(DriveModulePresetInfo clonedPreset)
    {
        _clonedPreset = clonedPreset;
        // This is read before Actualize can overwrite the clone's id, so it keeps the original id.
        SourceId = clonedPreset.Id;
        _presetInfo = clonedPreset;
        _newId = int.MinValue;
        IsValid = false;
    }
}
