/*
 * Backs the CRT review page. Its seven commands are enabled only once ViewMeasurement reports
 * LoadMeasurementDone, and they open dialogs, print, take a screenshot or navigate away. Results
 * come from the active measurement's AppCrtProtocol and are looked up again on each read. When a
 * protocol step's inclusion in the conclusion changes, statistics are recalculated and the bound
 * properties and CRTResultsChangedEvent are raised. Subscriptions to the steps are renewed every
 * time ProtocolSteps is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalmetor.NovaScope.Model.CRT;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Pages.CRT
{
  public sealed class CrtReviewVM : ViewModelBase, IOptimizationControlVM
  {
    /// <summary>
    /// Holds the steps last handed out, so their handlers can be detached on the next read.
    /// </summary>
    private List<ProtocolStep> protocolSteps = new();

    public CrtReviewVM(IViewManager viewManager, ViewMeasurement viewMeasurement) :
    base(PageNames.CrtReview, viewManager)
    {
      ViewMeasurement = viewMeasurement;

      ExportData = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.ExportData));
      Print = new RelayCommand(_ => IsReady, _ => ViewManager.ShowPrintWindow());
      TakeScreenshot = new RelayCommand(_ => IsReady, _ => ViewMeasurement.TakeScreenshot());
      MeasurementInfo = new RelayCommand(_ => IsReady, _ => ViewManager.ShowDialog(DialogNames.MeasurementData));
      ReviewMeasurement = new RelayCommand(_ => IsReady, _ => DoReviewOtherMeasurement());
      ViewAsMeasurement = new RelayCommand(_ => IsReady, _ => DoViewAsMeasurement());
      MainMenu = new RelayCommand(_ => IsReady, _ => DoMainMenu());
      ViewMeasurement.PropertyChanged += ViewMeasurementPropertyChanged;
    }

    public event EventHandler CRTResultsChangedEvent = (_, _) => { };

    public List<ProtocolStep> ProtocolSteps
    {
      get
      {
        // Handlers are detached from the previous list before they are attached to the new one.
        // This keeps one subscription per step across repeated reads, even when the same step
        // objects come back.
        if (protocolSteps != null)
        {
          foreach (ProtocolStep ps in protocolSteps)
          {
            ps.IncludeInConclusionChanged -= ProtocolStepIncludeInConclusionChanged;
          }
        }

        // Each read takes the steps from a fresh ProtocolResults lookup, which outside a CRT
        // application is a newly created ProtocolResults.
        protocolSteps = ProtocolResults.StepResultSteps;
        foreach (ProtocolStep ps in protocolSteps)
        {
          ps.IncludeInConclusionChanged += ProtocolStepIncludeInConclusionChanged;
        }

        return protocolSteps;
      }
    }

    public int SelectedInterval { get; set; }
    public ViewMeasurement ViewMeasurement { get; }
    public bool IsReady => ViewMeasurement.LoadMeasurementDone;

    public RelayCommand ExportData { get; }
    public RelayCommand Print { get; }
    public RelayCommand TakeScreenshot { get; }
    public RelayCommand MeasurementInfo { get; }
    public RelayCommand ReviewMeasurement { get; }
    public RelayCommand ViewAsMeasurement { get; }
    public RelayCommand MainMenu { get; }

    public ProtocolResults ProtocolResults
    {
      get
      {
        // Only a CRT application carries protocol results; any other state yields an empty, fresh
        // result set.
        if (ViewMeasurement is { ActiveMeasurement.ActiveApplication.AppType: General.Enums.EApplication.CRT })
        {
          // An application that reports CRT but is not an AppCrtProtocol, or that has no results,
          // also gives a new ProtocolResults.
          return (ViewMeasurement.ActiveMeasurement.ActiveApplication as AppCrtProtocol)?.ProtocolResults ?? new ProtocolResults();
        }

        return new ProtocolResults();
      }
    }

    /// <summary>
    /// One entry per step result, in their order, with ActualAvDelay cast to int; recomputed on
    /// every read.
    /// </summary>
    public List<int> Delays => ProtocolResults.StepResults.Select(psr => (int)psr.ActualAvDelay).ToList();

    private void DoReviewOtherMeasurement()
    {
      // Navigation is requested before the measurement is asked to exit; DoMainMenu keeps the same
      // order.
      ViewManager.NavigateTo(PageNames.SelectMeasurement);
      ViewMeasurement.RequestExit();
    }

    private void DoViewAsMeasurement()
    {
      ViewManager.NavigateTo(PageNames.GraphPanelReview);
    }

    private void DoMainMenu()
    {
      ViewManager.NavigateTo(PageNames.MainMenu);
      ViewMeasurement.RequestExit();
    }

    private void DoRecalculate()
    {
      // Statistics are recalculated on the looked-up ProtocolResults, then the views are told to
      // re-read the dependent properties. A re-read of ProtocolSteps also renews the step
      // subscriptions.
      ProtocolResults.CalculateStatistics();
      OnPropertyChanged(nameof(Delays));
      OnPropertyChanged(nameof(ProtocolResults));
      OnPropertyChanged(nameof(ProtocolSteps));
      NotifyCRTResultsChanged();
    }

    private void ViewMeasurementPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(ViewMeasurement.LoadMeasurementDone):
          // IsReadyChanged is dispatched, because the commands and the results depend on the load
          // having finished.
          Dispatch(IsReadyChanged);
          break;
        case nameof(ViewMeasurement.BlinkScreen):
          // A screen blink only re-queries whether TakeScreenshot can run.
          Dispatch(() => TakeScreenshot.OnCanExecuteChanged());
          break;
      }
    }

    private void ProtocolStepIncludeInConclusionChanged(object? sender, EventArgs e)
    {
      DoRecalculate();
    }

    /// <summary>
    /// Re-queries all seven commands, whose CanExecute is IsReady, then announces the results,
    /// which come from the now loaded measurement.
    /// </summary>
    private void IsReadyChanged()
    {
      ExportData.OnCanExecuteChanged();
      Print.OnCanExecuteChanged();
      TakeScreenshot.OnCanExecuteChanged();
      MeasurementInfo.OnCanExecuteChanged();
      ReviewMeasurement.OnCanExecuteChanged();
      ViewAsMeasurement.OnCanExecuteChanged();
      MainMenu.OnCanExecuteChanged();
      NotifyCRTResultsChanged();
      OnPropertyChanged(nameof(Delays));
      OnPropertyChanged(nameof(ProtocolResults));
      OnPropertyChanged(nameof(ProtocolSteps));
      OnPropertyChanged(nameof(IsReady));
    }

    private void NotifyCRTResultsChanged()
    {
      CRTResultsChangedEvent.Invoke(this, EventArgs.Empty);
    }
  }
}
