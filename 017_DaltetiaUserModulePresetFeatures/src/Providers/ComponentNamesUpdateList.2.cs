/*
 * Bundles four lists (current names, correct names, all correct names and devices) into one
 * mutable object. The constructor and each property store or return the given list references as
 * they are, with no copying or null checks.
 */
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.UserModulePreset.Features.Module.Providers;

internal sealed class ComponentNamesUpdateList
{
    private List<string> _currentNames;
    private List<string> _correctNames;
    private List<string> _allCorrectNames;
    private List<IDevice> _devices;

    /// <summary>
    /// The caller keeps the same List instances, so later changes made through either reference
    /// show up on both sides.
    /// </summary>
    internal ComponentNamesUpdateList(List<string> currentNames, List<string> correctNames, List<string> allCorrectNames, List<IDevice> devices)
    {
        _currentNames = currentNames;
        _correctNames = correctNames;
        _allCorrectNames = allCorrectNames;
        _devices = devices;
    }

    public List<string> CurrentNames
    {
        get => _currentNames;
        set => _currentNames = value;
    }

    public List<string> CorrectNames
    {
        get => _correctNames;
        set => _correctNames = value;
    }

    public List<string> AllCorrectNames
    {
        get => _allCorrectNames;
        set => _allCorrectNames = value;
    }

    public List<IDevice> Devices
    {
        get => _devices;
        set => _devices = value;
    }
}
