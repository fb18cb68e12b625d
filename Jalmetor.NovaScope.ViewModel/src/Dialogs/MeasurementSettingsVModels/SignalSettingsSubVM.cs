using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels;

public class SignalSettingsSubVM:ViewModelBase
{
    /// <summary>
    /// All available line colors
    /// </summary>
    private readonly List<Color> lineColors = new List<Color>();

    /// <summary>
    /// All available dash patterns for lines
    /// </summary>
    private readonly List<DashPattern> linePatterns = new List<DashPattern>();

    /// <summary>
    /// All available colors for printing lines
    /// </summary>
    private readonly List<Color> printColors = new List<Color>();

    /// <summary>
    /// All available dash patterns for printed lines
    /// </summary>
    private readonly List<DashPattern> printPatterns = new List<DashPattern>();

    /// <summary>
    /// The currently selected view signal
    /// </summary>
    private ViewSignalData selectedSignal;

    /// <summary>
    /// The settings to be changed
    /// </summary>
    private ViewSignalDataSettings viewSignalDataSettings;


    #region Constructor(s)

    public SignalSettingsSubVM(IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings) : base(DialogNames.SignalSettings, viewManager)
    {
        this.viewSignalDataSettings = viewSignalDataSettings;
        this.GetAvailableColorsAndStyles();

        this.LineColors = new OptionEnumList<Color>("AvailableLineColors", this.lineColors);
        this.PrintColors = new OptionEnumList<Color>("AvailablePrintColors", this.printColors);
        this.LinePatterns = new OptionEnumList<DashPattern>("AvailableLinePattersn", this.linePatterns);
        this.PrintPatterns = new OptionEnumList<DashPattern>("AvailablePrintPatterns", this.printPatterns);

        this.SignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableNumericSignals", this.viewSignalDataSettings.ViewSignalDatas
            .Where(vs => SignalChecker.CheckLicenseAndHardware(vs.SignalId)));

        this.selectedSignal = this.SignalsOptionList.SelectedItem;
        this.AllowedRanges = new OptionEnumList<GraphRange>("AllowedRanges", new Collection<GraphRange>(), false);
        this.AllowedLinkedSignals = new OptionEnumList<ViewSignalData>("AllowedLinkedSignals", new Collection<ViewSignalData>(), false);
    }

    #endregion

    #region Public Properties
    public override bool IsActive { get=>base.IsActive;
        set
        {
            base.IsActive = value;
            if (IsActive && AvailableSignals != null)
            {
                this.AvailableSignals.MoveCurrentToFirst();
                // The group of the first signal is expanded so the panel opens with that signal
                // visible.
                this.SetGroupState((this.AvailableSignals.CurrentItem as ViewSignalData)?.GroupName!, true);
                this.OnPropertyChanged(string.Empty);
                var sortDescriptions = AvailableSignals?.SortDescriptions;
                if (sortDescriptions != null )
                {
                    // Sorts are added only if fewer than two exist, so activating the panel again
                    // does not stack duplicate sort descriptions.
                    if (sortDescriptions.Count < 2)
                    {
                        this.AvailableSignals?.SortDescriptions.Add(new SortDescription("GroupId", ListSortDirection.Ascending));
                        this.AvailableSignals?.SortDescriptions.Add(new SortDescription("SignalId", ListSortDirection.Ascending));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the selected signal in the Signal selection (left) list
    /// </summary>
    public ViewSignalData SelectedSignal
    {
        get => this.selectedSignal;

        set
        {
            this.selectedSignal = value;
            this.SignalsOptionList.SelectedItem = value;
        }
    }

    /// <summary>
    /// Gets the signal Options
    /// </summary>
    public CollectionViewGeneric<ViewSignalData> AvailableSignals { get; private set; }

    /// <summary>
    /// Gets the signal Options
    /// </summary>
    public OptionEnumList<ViewSignalData> SignalsOptionList { get; private set; }

    /// <summary>
    /// Gets sets the options for the Range ComboBox
    /// </summary>
    public OptionEnumList<GraphRange> AllowedRanges { get; private set; }

    /// <summary>
    /// Gets the options for the Linked Signal ComboBox
    /// </summary>
    public OptionEnumList<ViewSignalData> AllowedLinkedSignals { get; private set; }

    /// <summary>
    /// Gets the options for the Line Color ComboBox
    /// </summary>
    public OptionEnumList<Color> LineColors { get; }

    /// <summary>
    /// Gets the options for the Print Color ComboBox
    /// </summary>
    public OptionEnumList<Color> PrintColors { get; }

    /// <summary>
    /// Gets the options for the Line Pattern ComboBox
    /// </summary>
    public OptionEnumList<DashPattern> LinePatterns { get; }

    /// <summary>
    /// Gets the options for the Print Pattern ComboBox
    /// </summary>
    public OptionEnumList<DashPattern> PrintPatterns { get; }

    /// <summary>
    /// Gets the visibility of the signal setting controls dependent on a value selected for a specific signal
    /// </summary>
    public Visibility SignalPropsVisibility => this.selectedSignal?.ShortName == null ? Visibility.Hidden : Visibility.Visible;

    /// <summary>
    /// Gets or sets Indicates if the signal has no link to another signal. This RadioButton is used to select the
    /// Range ComboBox
    /// </summary>
    public bool HasNoLink
    {
        get => this.selectedSignal?.Range.HasLink == false;

        set
        {
            if (value && this.selectedSignal?.Range.HasLink == true)
            {
                // Unlinking resets the signal to the first allowed range. A copy is stored so the
                // signal does not share the range instance with the combo box.
                this.AllowedRanges.SelectedItem = this.AllowedRanges.Items[0];
                this.selectedSignal.Range = new GraphRange(this.AllowedRanges.SelectedItem);

                this.OnPropertyChanged("HasLink");
                this.OnPropertyChanged("HasNoLink");
                this.OnPropertyChanged("HasAllowedLinkedSignals");
            }
        }
    }

    /// <summary>
    /// Gets or sets Indicates if the signal has a link to another signal. This RadioButton is used to select the
    /// Available Linked Signals ComboBox
    /// </summary>
    public bool HasLink
    {
        get => this.selectedSignal?.Range.HasLink == true;

        set
        {
            if (value && this.selectedSignal?.Range.HasLink == false)
            { 
                // After a signal change the link combo box may not have a selection yet, so the
                // first candidate is picked when one exists.
                if (this.AllowedLinkedSignals.SelectedItem == null // The selected signal has changed but does not yet have a range + AllowedLinkedSignals has not been updated
                    && this.AllowedLinkedSignals.Items.Count > 0) // Cannot set this in all cases (f.e when this has link and is cancelled)
                {
                    AllowedLinkedSignals.SelectedItem = AllowedLinkedSignals.Items[0];
                }
                // With no candidate to link to, the radio change is dropped and the signal keeps
                // its own range.
                if (this.AllowedLinkedSignals.SelectedItem == null)
                {
                    Logger.Error("SignalSettingsSubVM.HasLink AllowedLinkedSignals.SelectedItem is null");
                    return;
                }

                // The linked signal's range is copied, then tagged with that signal's id and
                // display name. An unknown id gives an empty name.
                var range = new GraphRange(this.AllowedLinkedSignals.SelectedItem.Range)
                {
                    LinkedSignalId = this.AllowedLinkedSignals.SelectedItem.SignalId,
                    LinkedSignalName = this.SignalsOptionList.Items.FirstOrDefault(vsd => vsd.SignalId == this.AllowedLinkedSignals.SelectedItem.SignalId)?.ShortDisplayName ?? string.Empty
                };
                
                if (this.selectedSignal != null)
                {
                    this.selectedSignal.Range = range;
                }

                this.OnPropertyChanged("HasLink");
                this.OnPropertyChanged("HasNoLink");
                this.OnPropertyChanged("HasAllowedLinkedSignals");
            }
        }
    }
    #endregion

    /// <summary>
    /// Gets an indication if the selected signal can be linked with another
    /// </summary>
    public bool HasAllowedLinkedSignals => this.AllowedLinkedSignals.Items.Count > 0;

    #region Public Methods

    /// <summary>
    /// Update the view signal data settings <paramref name="viewSignalDataSettings"/> and overwrite the old parameter with changed settings.
    /// </summary>
    /// <param name="viewSignalDataSettings">ViewSignalDataSettings with the settings to be made</param>
    public void UpdateSettings(ViewSignalDataSettings viewSignalDataSettings)
    {
        this.viewSignalDataSettings = viewSignalDataSettings;

        // Fill the signal dropdown list
        this.SignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableNumericSignals", this.viewSignalDataSettings.ViewSignalDatas.Where(vsd => vsd.SignalVisibility != ESignalVisibility.None && SignalChecker.CheckLicenseAndHardware(vsd.SignalId)).OrderBy(vsd => vsd.GroupId).ThenBy(vsd => vsd.SignalId));
        // Linked names are refreshed from the filtered list. A link to a signal that was filtered
        // out gets an empty name.
        foreach (var viewSignalDataItem in this.SignalsOptionList.Items)
        {
            if (!viewSignalDataItem.Range.HasLink)
            {
                continue;
            }

            viewSignalDataItem.Range.LinkedSignalName = this.SignalsOptionList.Items.FirstOrDefault(vsd => vsd.SignalId == viewSignalDataItem.Range.LinkedSignalId)?.ShortDisplayName ?? string.Empty;
        }

        // Items[0] needs at least one signal that passes the visibility, licence and hardware
        // filter. With none, this line throws before the null check below is reached.
        this.SignalsOptionList.SelectedItem = this.SignalsOptionList.Items[0];
        // The handler is attached after the first selection, so that selection does not run
        // UpdateCmbInfo before the combo boxes exist.
        this.SignalsOptionList.SelectedItemChanged += this.SignalsOptionList_SelectedItemChanged;
        this.selectedSignal = this.SignalsOptionList.SelectedItem;

        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.UpdateSettings: selectedSignal was null");
            return;
        }

        // Updates the ComboBoxes for each owner of a ViewSignalData
        this.AllowedRanges = new OptionEnumList<GraphRange>("AllowedRanges", this.selectedSignal.AllowedRanges, false);
        this.AllowedRanges.SelectedItem = this.selectedSignal.Range;
        this.AllowedRanges.SelectedItemChanged += this.AllowedRangesSelectedItemChanged;
        this.AllowedLinkedSignals = new OptionEnumList<ViewSignalData>("AllowedLinkedSignals", this.GetAllowedLinkedSignals(), false);

        // In the case of ECgSignals, AllowedLinkedSignals can be empty, thus can't be selected
        if (this.selectedSignal.Range.HasLink)
        {
            this.AllowedLinkedSignals.SelectedItem = this.SignalsOptionList.Items.FirstOrDefault(vsd => vsd.SignalId == this.selectedSignal.Range.LinkedSignalId);
        }

        this.AllowedLinkedSignals.SelectedItemChanged += this.AvailableLinkedSignalsSelectedItemChanged;
        this.LineColors.SelectedItem = this.selectedSignal.LineColorScreen;
        this.LineColors.SelectedItemChanged += this.LineColorsSelectedItemChanged;
        this.PrintColors.SelectedItem = this.selectedSignal.LineColorPrinter;
        this.PrintColors.SelectedItemChanged += this.PrintColorsSelectedItemChanged;
        this.LinePatterns.SelectedItem = this.selectedSignal.DashPatternScreen;
        this.LinePatterns.SelectedItemChanged += this.LinePatternsSelectedItemChanged;
        this.PrintPatterns.SelectedItem = this.selectedSignal.DashPatternPrinter;
        this.PrintPatterns.SelectedItemChanged += this.PrintPatternsSelectedItemChanged;

        // The grouped view wraps the same item collection, so edits to items show in the grouped
        // list.
        this.AvailableSignals = new CollectionViewGeneric<ViewSignalData>(new ListCollectionView(SignalsOptionList.Items));
        this.AvailableSignals.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
        // Raising PropertyChanged with an empty name tells bindings that every property changed,
        // so they rebind to the new lists created above.
        this.OnPropertyChanged(string.Empty );
        this.AvailableSignals.SortDescriptions.Add(new SortDescription("GroupId", ListSortDirection.Ascending));
        this.AvailableSignals.SortDescriptions.Add(new SortDescription("SignalId", ListSortDirection.Ascending));

    }

    /// <summary>
    /// Save all the settings suggested by the user
    /// </summary>
    public void Accept()
    {
        // Each edited item replaces the entry it matches in a copy of the stored list. A new
        // ViewSignalData is stored, so later edits to the working items do not reach the accepted
        // settings.
        var viewSignalDatas = new SettingsBaseList<ViewSignalData>(viewSignalDataSettings.ViewSignalDatas);
        foreach (var vm in this.SignalsOptionList.Items)
        {
            // IndexOf must find every working item in the stored list. Items come from that same
            // source, so each one is expected to be present.
            int index = viewSignalDatas.IndexOf(vm);
            viewSignalDatas[index] = new ViewSignalData(vm);
        }
        this.viewSignalDataSettings.ViewSignalDatas = viewSignalDatas;

        // Discard the eventhandlers
        this.SignalsOptionList.SelectedItemChanged -= this.SignalsOptionList_SelectedItemChanged;
        this.AllowedRanges.SelectedItemChanged -= this.AllowedRangesSelectedItemChanged;
        this.AllowedLinkedSignals.SelectedItemChanged -= this.AvailableLinkedSignalsSelectedItemChanged;
        this.LineColors.SelectedItemChanged -= this.LineColorsSelectedItemChanged;
        this.PrintColors.SelectedItemChanged -= this.PrintColorsSelectedItemChanged;
        this.LinePatterns.SelectedItemChanged -= this.LinePatternsSelectedItemChanged;
        this.PrintPatterns.SelectedItemChanged -= this.PrintPatternsSelectedItemChanged;
    }

    /// <summary>
    /// Revert to the original settings
    /// </summary>
    public void Cancel()
    {
        // Discard the eventhandlers
        this.SignalsOptionList.SelectedItemChanged -= this.SignalsOptionList_SelectedItemChanged;
        this.AllowedRanges.SelectedItemChanged -= this.AllowedRangesSelectedItemChanged;
        this.AllowedLinkedSignals.SelectedItemChanged -= this.AvailableLinkedSignalsSelectedItemChanged;
        this.LineColors.SelectedItemChanged -= this.LineColorsSelectedItemChanged;
        this.PrintColors.SelectedItemChanged -= this.PrintColorsSelectedItemChanged;
        this.LinePatterns.SelectedItemChanged -= this.LinePatternsSelectedItemChanged;
        this.PrintPatterns.SelectedItemChanged -= this.PrintPatternsSelectedItemChanged;
    }
    #endregion

    /// <summary>
    /// Reads the signals that can be linked to the the <paramref name="selectedSignal"/> parameter
    /// </summary>
    /// <returns>The list of signals that can be linked to the <paramref name="selectedSignal"/></returns>
    private List<ViewSignalData> GetAllowedLinkedSignals()
    {
        // If another signal already links to the selected one, the selected signal may not link
        // further, so the list returned below is empty. Example: B links to A, so selecting A
        // gives no link choices.
        bool alreadyHasPairedLinkedSignal = this.SignalsOptionList.Items.Any(vsd => vsd.Range.HasLink && vsd.Range.LinkedSignalId == this.selectedSignal?.SignalId);

        // Create a list with indications the signals that can be selected in the list of linked signals to the selected signal
        return alreadyHasPairedLinkedSignal || this.selectedSignal?.IsEcgSignal == true
                   ? new List<ViewSignalData>()
                   : this.SignalsOptionList.Items.Where(vsd => !vsd.Range.HasLink && vsd.SignalId != this.selectedSignal?.SignalId && !vsd.IsEcgSignal).ToList();
    }

    /// <summary>
    /// Initialise the options in the Range, Linked signal, Line color, Print color, Line dash pattern and print dash pattern combo boxes
    /// Calls to this method are only required if the selected signal or a properyty of the selected signal (Range) changes 
    /// </summary>
    private void UpdateCmbInfo()
    {
        // Add the ranges for the currently selected signal. A new list is required otherwise we call AddRanges on each GraphSignalData
        // (that share the range)     
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.UpdateCmbInfo: selectedSignal was null");
            return;
        }

        // Turn off event notifaction, else some settings might be set doublechecked
        this.AllowedRanges.SelectedItemChanged -= this.AllowedRangesSelectedItemChanged;
        this.AllowedLinkedSignals.SelectedItemChanged -= this.AvailableLinkedSignalsSelectedItemChanged;
        this.LineColors.SelectedItemChanged -= this.LineColorsSelectedItemChanged;
        this.PrintColors.SelectedItemChanged -= this.PrintColorsSelectedItemChanged;
        this.LinePatterns.SelectedItemChanged -= this.LinePatternsSelectedItemChanged;
        this.PrintPatterns.SelectedItemChanged -= this.PrintPatternsSelectedItemChanged;

        // A new collection is made so the combo box does not hold the signal's own AllowedRanges
        // list.
        this.AllowedRanges.Items = new ObservableCollection<GraphRange>(this.selectedSignal.AllowedRanges);
        this.AllowedRanges.SelectedItem = this.selectedSignal.Range;

        // Add the signals which can be linked to the selected signal
        this.AllowedLinkedSignals.Items = new ObservableCollection<ViewSignalData>(this.GetAllowedLinkedSignals());

        // In the case of ECgSignals, AllowedLinkedSignals can be empty, thus can't be selected
        if (this.selectedSignal.Range.HasLink)
        {
            this.AllowedLinkedSignals.SelectedItem = this.SignalsOptionList.Items.FirstOrDefault(vsd => vsd.SignalId == this.selectedSignal.Range.LinkedSignalId);
        }

        this.LineColors.SelectedItem = this.selectedSignal.LineColorScreen;
        this.PrintColors.SelectedItem = this.selectedSignal.LineColorPrinter;
        this.LinePatterns.SelectedItem = this.selectedSignal.DashPatternScreen;
        this.PrintPatterns.SelectedItem = this.selectedSignal.DashPatternPrinter;

        // Turn on event notification again
        this.AllowedRanges.SelectedItemChanged += this.AllowedRangesSelectedItemChanged;
        this.AllowedLinkedSignals.SelectedItemChanged += this.AvailableLinkedSignalsSelectedItemChanged;
        this.LineColors.SelectedItemChanged += this.LineColorsSelectedItemChanged;
        this.PrintColors.SelectedItemChanged += this.PrintColorsSelectedItemChanged;
        this.LinePatterns.SelectedItemChanged += this.LinePatternsSelectedItemChanged;
        this.PrintPatterns.SelectedItemChanged += this.PrintPatternsSelectedItemChanged;
    }

    #region EventHandlers

    private void AllowedRangesSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.UpdateCmbInfo: selectedSignal was null");
            return;
        }

        var range = this.AllowedRanges.SelectedItem;
        if (range == null)
        {
            Logger.Error("SignalSettingsSubVM.UpdateCmbInfo: range was null");
            return;
        }

        // In the case of EcgSignal the range of all ECG signals is updated, so the combobox content need to be updated
        if (this.selectedSignal.IsEcgSignal)
        {
            foreach (var vsd in this.SignalsOptionList.Items)
            {
                if (vsd.IsEcgSignal)
                {
                    vsd.Range = range;
                }
            }
        }
        else
        {
            if (this.SignalsOptionList.SelectedItem == null)
            {
                Logger.Error("SignalSettingsSubVM.UpdateCmbInfo: this.SignalsOptionList.SelectedItem was null");
                return;
            }

            this.selectedSignal.Range = range;
            // Both the tracked field and the list's current item get the range, so the left list
            // and the combo boxes read the same value.
            this.SignalsOptionList.SelectedItem.Range = range;

            // Signals linked to this one copy its new range but keep their own link id and name,
            // so each stays linked while showing the new values.
            foreach (var vsd in this.SignalsOptionList.Items)
            {
                if (vsd.Range.HasLink && vsd.Range.LinkedSignalId == this.selectedSignal.SignalId)
                {
                    // A new GraphRange is built for each linked signal so that none of them shares
                    // one range object with the source signal.
                    var rangenew = new GraphRange(range);
                    rangenew.LinkedSignalId = vsd.Range.LinkedSignalId;
                    rangenew.LinkedSignalName = vsd.Range.LinkedSignalName;
                    vsd.Range = rangenew;
                }
            }
        }
    }

    private void AvailableLinkedSignalsSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.AvailableLinkedSignalsSelectedItemChanged: selectedSignal was null");
            return;
        }

        if (this.AllowedLinkedSignals.SelectedItem == null)
        {
            Logger.Error("SignalSettingsSubVM.AvailableLinkedSignalsSelectedItemChanged: AllowedLinkedSignals.SelectedItem was null");
            return;
        }

        // Setting the Range property of the selected signal will unlink the previously paired signal, leaving the range of that signal incorrect
        var range = new GraphRange(this.AllowedLinkedSignals.SelectedItem.Range)
                        {
                            LinkedSignalId = this.AllowedLinkedSignals.SelectedItem.SignalId,
                            LinkedSignalName = this.SignalsOptionList.Items.FirstOrDefault(vsd => vsd.SignalId == this.AllowedLinkedSignals.SelectedItem.SignalId)?.ShortDisplayName ?? string.Empty
                        };


        this.selectedSignal.Range = range;
    }

    private void LineColorsSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.LineColorsSelectedItemChanged: selectedSignal was null");
            return;
        }

        this.selectedSignal.LineColorScreen = this.LineColors.SelectedItem;
        // The min/max colour comes from HalfColor of the chosen line colour, while the point
        // colour equals the line colour, so all three stay consistent.
        this.selectedSignal.MinMaxColorScreen = this.selectedSignal.HalfColor(this.LineColors.SelectedItem);
        this.selectedSignal.PointColorScreen = this.LineColors.SelectedItem;
    }

    private void PrintColorsSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.PrintColorsSelectedItemChanged: selectedSignal was null");
            return;
        }

        this.selectedSignal.LineColorPrinter = this.PrintColors.SelectedItem;
        // Print colours follow the same rule: min/max uses HalfColor and the point colour matches
        // the line colour.
        this.selectedSignal.MinMaxColorPrinter = this.selectedSignal.HalfColor(this.PrintColors.SelectedItem);
        this.selectedSignal.PointColorPrinter = this.PrintColors.SelectedItem;
    }

    private void LinePatternsSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.LinePatternsSelectedItemChanged: selectedSignal was null");
            return;
        }

        if (this.LinePatterns.SelectedItem == null)
        {
            Logger.Error("SignalSettingsSubVM.LinePatternsSelectedItemChanged: LinePatterns.SelectedItem was null");
            return;
        }

        // A copy of the pattern is stored so signals do not share the option list's DashPattern
        // instance.
        this.selectedSignal.DashPatternScreen = new DashPattern(this.LinePatterns.SelectedItem);
    }

    private void PrintPatternsSelectedItemChanged(object sender, EventArgs e)
    {
        if (this.selectedSignal == null)
        {
            Logger.Error("SignalSettingsSubVM.PrintPatternsSelectedItemChanged: selectedSignal was null");
            return;
        }

        if (this.PrintPatterns.SelectedItem == null)
        {
            Logger.Error("SignalSettingsSubVM.PrintPatternsSelectedItemChanged: PrintPatterns.SelectedItem was null");
            return;
        }

        this.selectedSignal.DashPatternPrinter = new DashPattern(this.PrintPatterns.SelectedItem);
    }

    private void SignalsOptionList_SelectedItemChanged(object sender, EventArgs e)
    {
        this.UpdateCmbInfo();
        this.OnPropertyChanged("HasAllowedLinkedSignals");
        this.OnPropertyChanged("HasLink");
        this.OnPropertyChanged("HasNoLink");
        this.OnPropertyChanged("SelectedSignal");
    }

    #endregion
    /// <summary>
    /// Initialise the lists with colors and dash patterns for linegraphs
    /// </summary>
    private void GetAvailableColorsAndStyles()
    {
        // Colors
        this.lineColors.Clear();
        // A missing colour section leaves the list empty. An entry with a missing or invalid Value
        // makes ConvertFromString fail.
        var availableLineColors = FactorySettings.Instance.AvailableLineColors?.Descendants("Color") ?? Array.Empty<XElement>();
        foreach (XElement element in availableLineColors)
        {
            var colour = (Color)ColorConverter.ConvertFromString(element.Attribute("Value")?.Value);
            this.lineColors.Add(colour);
        }

        this.printColors.Clear();
        var availablePrintColors = FactorySettings.Instance.AvailablePrintColors?.Descendants("Color") ?? Array.Empty<XElement>();
        foreach (XElement element in availablePrintColors)
        {
            var colour = (Color)ColorConverter.ConvertFromString(element.Attribute("Value")?.Value);
            this.printColors.Add(colour);
        }

        // Dash patterns
        this.linePatterns.Clear();
        var availableLinestyles = FactorySettings.Instance.AvailableLineStyles?.Descendants("LineStyle") ?? Array.Empty<XElement>();
        foreach (XElement element in availableLinestyles)
        {
            // When the Value attribute cannot be parsed, the default array {1.0, 0.0} is passed to
            // DashPattern instead.
            var dashpattern = new DashPattern(element.Attribute("Value").ParseDoubleArray(new[] { 1.0, 0.0 }));
            this.linePatterns.Add(dashpattern);
        }

        this.printPatterns.Clear();
        var availablePrintStyles = FactorySettings.Instance.AvailablePrintStyles?.Descendants("LineStyle") ?? Array.Empty<XElement>();
        foreach (XElement element in availablePrintStyles)
        {
            var dashpattern = new DashPattern(element.Attribute("Value").ParseDoubleArray(new[] { 1.0, 0.0 }));
            this.printPatterns.Add(dashpattern);
        }
    }

    /// <summary>
    /// Every signal in the named group gets the same expansion flag. The view is then refreshed so
    /// the grouped list redraws.
    /// </summary>
    private void SetGroupState(string groupName, bool isExpanded)
    {
        // A null group name, for example from an empty view, does nothing.
        if ( groupName == null )
        {
            return;
        }

        foreach (var viewSignalData in this.SignalsOptionList.Items)
        {
            if (viewSignalData.GroupName == groupName)
            {
                viewSignalData.IsGroupExpanded = isExpanded;
            }
        }
        AvailableSignals?.Refresh();
    }
}
