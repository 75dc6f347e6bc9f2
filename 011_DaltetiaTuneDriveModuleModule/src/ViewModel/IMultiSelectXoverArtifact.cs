/*
 * Initialised with a selection of DriveModule and output DSP model pairs for multi-select
 * crossover work.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    public interface IMultiSelectXoverArtifact
    {
        void Init(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection);
    }
}
