/*
 * Exposes CRT protocol results and a list of integer delays, plus an event named for changes to
 * the results.
 */
using Jalmetor.NovaScope.Model.CRT;

namespace Jalmetor.NovaScope.ViewModel.Pages.CRT
{
    public interface IOptimizationControlVM
    {
        ProtocolResults ProtocolResults { get; }

        System.Collections.Generic.List<int> Delays { get; }
        event System.EventHandler CRTResultsChangedEvent;
    }
}
