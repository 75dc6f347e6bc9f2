/*
 * Carries response curves and parameter objects handed in at construction, exposing them only as
 * enumerables; MEF creates a new instance for each import.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ResponseGraphItemsViewModels
    {
        private List<object> _params;
        private List<ResponseCurveBase> _graphs;
        public IEnumerable<ResponseCurveBase> Graphs => _graphs;
        public IEnumerable<object> Params => _params;

        public ResponseGraphItemsViewModels(List<ResponseCurveBase> graphs, List<object> @params)
        {
            // Stores the caller's lists themselves, so later changes to them show through Graphs
            // and Params.
            _params = @params;
            _graphs = graphs;
        }
    } 
}
