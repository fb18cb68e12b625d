/*
 * Shows the measurement files found in a local directory and lets the user pick one, switch
 * directories, and open the choice for review. Activating the page reloads the settings, sets how
 * far the file browser may reach and rebuilds the name list. A name picked in MeasurementNames is
 * matched back to its MeasurementFile by the SelectedMeasurementChanged handler. The selection
 * itself lives as the first entry of viewFiles.SelectedLocalSources, which the SelectedMeasurement
 * property reads and writes. Wherever the code sets MeasurementNames on its own, it detaches that
 * handler first and reattaches it afterwards, so those writes do not loop back into the selection.
 */
namespace Jalmetor.NovaScope.ViewModel.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings;
    using LanguageStore = Jalmetor.NovaScope.Settings.LanguageStore;
    using Jalmetor.NovaScope.ViewModel.Dialogs;
    using Jalmetor.NovaScope.ViewModel.Navigation;
    using Jalmetor.NovaScope.ViewModel.Views;
    using System.Windows.Forms;

    /// <summary>
    /// The ViewModel for the select measurement view.
    /// </summary>
    public sealed class SelectMeasurementVM : ViewModelBase
    {
        /// <summary>
        /// DoBrowse writes this scratch file into the chosen folder, reads it back and deletes it,
        /// to check that the folder can be written and read.
        /// </summary>
        private const string TestFileName = "test.tmp";
        private const string TestFileContents = "contents";
        private readonly SettingReference<MeasurementSettings> measurementSettingsRef;
        private readonly SettingReference<RegionalSettings> regionalSettingsRef;
        private readonly ViewFiles viewFiles;
        /// <summary>
        /// Directory paths longer than this are shortened from the left before display.
        /// </summary>
        private const int MaxNrOfCharsInDirString = 85;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectMeasurementVM"/> class.
        /// </summary>
        /// <param name="viewManager">The view manager.</param>
        /// <param name="regionalSettingsRef">Reference to regional settings</param>
        /// <param name="measurementSettingsRef">Reference to measurement settings</param>
        /// <param name="viewFiles">Reference to the measurement files</param>
        public SelectMeasurementVM(
            IViewManager viewManager,
            SettingReference<RegionalSettings> regionalSettingsRef,
            SettingReference<MeasurementSettings> measurementSettingsRef,
            ViewFiles viewFiles)
            : base(PageNames.SelectMeasurement, viewManager)
        {
            this.viewFiles = viewFiles;

            this.regionalSettingsRef = regionalSettingsRef;
            this.measurementSettingsRef = measurementSettingsRef;

            this.MainMenu = new RelayCommandAlways(_ => this.ViewManager.NavigateTo(PageNames.MainMenu));

            this.Browse = new RelayCommandAlways(_ => this.DoBrowse());
            // The button is enabled only while viewFiles.CanOpen holds. Selection and list changes
            // re-raise CanExecuteChanged through the view manager so the button updates.
            this.OpenMeasurement = new RelayCommand(_ => this.viewFiles.CanOpen, _ => this.DoOpenMeasurement());
            // Starts empty and is filled by UpdateList when the page becomes active.
            this.MeasurementNames = new OptionStringList(
                "Measurements",
                new List<string>());
        }
        /// <summary>
        /// Gets a value indicating whether the view is active. Used to update the UI.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }

            set
            {
                base.IsActive = value;
                if (this.IsActive)
                {
                    // Settings are re-read on each activation, so values changed on other pages
                    // are picked up.
                    this.regionalSettingsRef.Update();
                    this.measurementSettingsRef.Update();

                    // A NovaScope application that is not of CRT type may browse local locations
                    // only. Every other combination gets full access.
                    if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication != EApplicationType.NovaScopeCrt)
                    {
                        this.viewFiles.LocationAccess = ELocationAccess.AllowLocal;
                    }
                    else
                    {
                        this.viewFiles.LocationAccess = ELocationAccess.AllowAll;
                    }

                    // UpdateList also reattaches the selection handler that deactivation removes.
                    this.UpdateList();

                    this.OnPropertyChanged("Directory");
                }
                else
                {
                    // Once the page is inactive, changes to MeasurementNames no longer reach
                    // SelectedLocalSources.
                    this.MeasurementNames.SelectedItemChanged -= this.SelectedMeasurementChanged;
                }
            }
        }

        /// <summary>
        /// Gets the directory. 
        /// </summary>
        public string Directory
        {
            get
            {
                string dir = this.viewFiles.RootedLocalDirectory;
                // The number of characters, the same as dir.Length.
                int length = dir.Count();

                if (length > MaxNrOfCharsInDirString)
                {
                    // Example: a 100-character path whose first separator is at index 2 loses 3
                    // characters per pass, then its next leading folder, and so on. The loop stops
                    // once the length is at most 85 and at most 80 characters follow the first
                    // separator, for instance 81 characters with the separator at index 6.
                    int pos = dir.IndexOf(Path.DirectorySeparatorChar);

                    // Both bounds must hold before the loop stops. The text after the first
                    // separator must be at most 80 characters, and the whole string at most 85.
                    // With no separator left, nothing more can be dropped, and the rest is kept.
                    while (pos >= 0 && (((length - pos) > 80) || length > MaxNrOfCharsInDirString))
                    {
                        dir = dir.Remove(0, pos + 1);
                        pos = dir.IndexOf(Path.DirectorySeparatorChar);
                        length = dir.Count();
                    }

                    // A padded width of length + 1 prepends exactly one separator, and length + 4
                    // then prepends three dots. The 81-character example becomes "...\" followed
                    // by the kept text, 85 characters in all.
                    dir = dir.PadLeft(length + 1, Path.DirectorySeparatorChar);
                    dir = dir.PadLeft(length + 4, '.');
                }

                return dir;
            }
        }

        /// <summary>
        /// Gets the report which should be created.
        /// </summary>
        public string Report
        {
            get
            {
                // Null when nothing is selected.
                return this.SelectedMeasurement?.Identifier;
            }
        }

        /// <summary>
        /// Gets the main menu command.
        /// </summary>
        public RelayCommandAlways MainMenu { get; private set; }

        /// <summary>
        /// Gets the browse command.
        /// </summary>
        public RelayCommandAlways Browse { get; private set; }

        /// <summary>
        /// Gets the report command.
        /// </summary>
        public RelayCommand OpenMeasurement { get; }

        /// <summary>
        /// Gets a list with all the measurement identifiers.
        /// </summary>
        public OptionStringList MeasurementNames { get; }

        /// <summary>
        /// Gets all the measurements.
        /// </summary>
        public IList<MeasurementFile> Measurements
        {
            get
            {
                // A new list is built on each read, newest first by MeasurementDate. Bindings pick
                // it up when UpdateList raises "Measurements".
                return new List<MeasurementFile>(this.viewFiles.LocalSources.OrderByDescending(x => x.MeasurementDate));
            }
        }

        /// <summary>
        /// Gets the selected measurement.
        /// </summary>
        public MeasurementFile SelectedMeasurement
        {
            get
            {
                // Only the first entry of the shared list counts as the selected measurement. An
                // empty list yields null.
                IList<MeasurementFile> selected = this.viewFiles.SelectedLocalSources;
                MeasurementFile selection = null;

                if (selected.Count > 0)
                {
                    selection = selected[0];
                }

                return selection;
            }

            set
            {
                // The shared list is replaced by at most one file. A null value simply clears it.
                this.viewFiles.SelectedLocalSources.Clear();

                if (value != null)
                {
                    this.viewFiles.SelectedLocalSources.Add(value);

                    // The handler is detached so that writing SelectedItem does not re-enter
                    // SelectedMeasurementChanged and set this property again.
                    this.MeasurementNames.SelectedItemChanged -= this.SelectedMeasurementChanged;
                    this.MeasurementNames.SelectedItem = value.Identifier;
                    this.MeasurementNames.SelectedItemChanged += this.SelectedMeasurementChanged;
                }

                this.OnPropertyChanged("Report");

                this.ViewManager.Dispatch(() => this.OpenMeasurement.OnCanExecuteChanged());
            }
        }


        /// <summary>
        /// Opens the measurement.
        /// </summary>
        private void DoOpenMeasurement()
        {
            // The local files are opened before navigation. The switch below then reads the
            // selection to choose the review page.
            this.viewFiles.OpenLocal();

            // With no selection the null-conditional yields null, which falls to the default
            // branch.
            switch (this.SelectedMeasurement?.Application)
            {
                // Any application other than CRT, and a null selection, goes to the
                // graph panel review.
                case EApplication.NovaScope:
                default:
                    this.ViewManager.NavigateTo(PageNames.GraphPanelReview);
                    break;

                case EApplication.CRT:
                    this.ViewManager.NavigateTo(PageNames.CrtReview);
                    break;
            }
        }

        /// <summary>
        /// Opens a directory selection window.
        /// </summary>
        private void DoBrowse()
        {
            if (FactorySettings.Instance.IsNovaScopeApplication && ApplicationType.TypeOfApplication != EApplicationType.NovaScopeCrt)
            {
                this.viewFiles.LocationAccess = (ApplicationType.TypeOfApplication == EApplicationType.NovaScopeCrt) ? ELocationAccess.AllowLocal : ELocationAccess.AllowLocal;
                this.viewFiles.CanCreateDirectory = false;
                this.viewFiles.SavePathAsLastUsedOnAccept = true;
                this.viewFiles.ShowMeasurements = true;
                this.viewFiles.ShowLicenseFiles = false;
                this.viewFiles.ClearAllowedDirectories();
                // The in-app directory browser starts at the current local path.
                this.viewFiles.SelectedAllowedDirectoryFullName = this.viewFiles.LocalPath;

                // The new path is adopted, and the list rebuilt, only when the dialog returns
                // true.
                if (this.ViewManager.ShowDialog(DialogNames.DirectoryBrowser))
                {
                    this.viewFiles.LocalPath = this.viewFiles.SelectedAllowedDirectoryFullName;
                    this.UpdateList();
                    this.OnPropertyChanged("Directory");
                }
            }
            else
            {
                // The other branch uses the Windows Forms folder browser, starting at the stored
                // measurement directory.
                var dialog = new FolderBrowserDialog();
                dialog.SelectedPath = this.measurementSettingsRef.Setting.MeasurementDirectory;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string name = LanguageStore.LanguageStore.Instance.GetString("SelectDirectory.Caption");

                    try
                    {
                        // Probe: write a known text, read it back and delete the file. Only a
                        // folder that passes the probe is adopted.
                        string fileName = Path.Combine(new DirectoryInfo(dialog.SelectedPath).FullName, TestFileName);
                        using (StreamWriter writer = new StreamWriter(fileName))
                        {
                            writer.Write(TestFileContents);
                        }

                        using (StreamReader reader = new StreamReader(fileName))
                        {
                            if (reader.ReadToEnd() != TestFileContents)
                            {
                                // A mismatched read-back is raised as IOException, so it produces
                                // the same message as any other I/O failure.
                                throw new IOException();
                            }
                        }

                        File.Delete(fileName);

                        this.viewFiles.LocalPath = dialog.SelectedPath;
                        // The settings are copied, changed and assigned back as a new object
                        // rather than edited in place.
                        MeasurementSettings cs = new MeasurementSettings(this.measurementSettingsRef.Setting);
                        cs.MeasurementDirectory = dialog.SelectedPath;
                        this.measurementSettingsRef.Setting = cs;
                        this.UpdateList();
                        this.OnPropertyChanged("Directory");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access denied while writing or reading the probe file.
                        string content = LanguageStore.LanguageStore.Instance.GetString("SelectDirectory.NoAccess");
                        this.ViewManager.ShowInformationWindow(name, content);
                    }
                    catch (IOException)
                    {
                        // Any other I/O failure, including a failed read-back.
                        string content = LanguageStore.LanguageStore.Instance.GetString("SelectDirectory.NoReadOrWriteRights");
                        this.ViewManager.ShowInformationWindow(name, content);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the list.
        /// </summary>
        private void UpdateList()
        {
            // Names are taken in LocalSources order, which is not the date order used by
            // Measurements.
            ObservableCollection<string> list = new ObservableCollection<string>();

            foreach (MeasurementFile file in this.viewFiles.LocalSources)
            {
                list.Add(file.Identifier);
            }

            // The handler is detached while Items and SelectedItem are replaced, so the rebuild
            // does not change SelectedLocalSources.
            this.MeasurementNames.SelectedItemChanged -= this.SelectedMeasurementChanged;
            this.MeasurementNames.Items = list;
            // The selection is cleared first. The name of a measurement still held in
            // SelectedLocalSources is then restored.
            this.MeasurementNames.SelectedItem = string.Empty;

            if (this.SelectedMeasurement != null)
            {
                this.MeasurementNames.SelectedItem = this.SelectedMeasurement.Identifier;
            }

            this.MeasurementNames.SelectedItemChanged += this.SelectedMeasurementChanged;

            this.OnPropertyChanged("Measurements");
            this.OnPropertyChanged("SelectedMeasurement");

            // The Open command's state can change with the list, so it is re-queried.
            this.ViewManager.Dispatch(() => this.OpenMeasurement.OnCanExecuteChanged());
        }

        /// <summary>
        /// Called when the value of the selected measurement changes.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The e event arguments.</param>
        private void SelectedMeasurementChanged(object sender, EventArgs e)
        {
            // Finds the first file whose Identifier equals the picked name. A null or unmatched
            // name leaves the current selection unchanged.
            foreach (MeasurementFile file in this.viewFiles.LocalSources)
            {
                if (this.MeasurementNames.SelectedItem?.Equals(file.Identifier) == true)
                {
                    // The setter writes the same name back to MeasurementNames with the handler
                    // detached, so this does not recurse.
                    this.SelectedMeasurement = file;
                    this.OnPropertyChanged("SelectedMeasurement");
                    this.ViewManager.Dispatch(() => this.OpenMeasurement.OnCanExecuteChanged());
                    break;
                }
            }
        }
    }
}
