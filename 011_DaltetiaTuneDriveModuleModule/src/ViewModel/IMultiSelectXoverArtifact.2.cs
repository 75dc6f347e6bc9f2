/*
 * Declares setting up a multi-select crossover item from a sequence of drive module and output DSP
 * model pairs.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IMultiSelectXoverArtifact
    {
        void Init(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection);
    }
}
