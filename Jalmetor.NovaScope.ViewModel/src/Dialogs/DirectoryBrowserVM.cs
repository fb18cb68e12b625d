/*
 * Runs a folder-picking dialog over the allowed directories that ViewFiles exposes, with an
 * optional file name field and commands to create, rename or delete folders. ViewFiles is the
 * shared channel: a caller sets its flags and current selection, shows the dialog, and reads
 * SelectedAllowedDirectoryFullName and NewAllowedFilename after it closes. Each activation resets
 * the file name from the dialog argument and reloads the measurement settings if they changed.
 * Accept can also write the chosen folder into the measurement settings as the measurement
 * directory. Cancel puts the selection back to that stored directory.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings;
using LanguageStore = Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public class DirectoryBrowserVM : ViewModelBase
    {
        public string InvalidFilenameText { get; private set; } = string.Empty;

        public string NewDirectoryName { get; set; } = string.Empty;
        #region Constructor
        /// <summary>
        /// Reference fetched once from SettingsManager; MeasurementSettingsRef falls back to it
        /// when it is given null.
        /// </summary>
        private readonly SettingReference<MeasurementSettings> measurementSettingsRefDefault;
        /// <summary>
        /// Working instance: DoAccept edits it and assigns it back to the reference, and DoCancel
        /// reads its MeasurementDirectory to restore the selection.
        /// </summary>
        MeasurementSettings measurementSettings;
        private SettingReference<MeasurementSettings> measurementSettingsRef;
        public DirectoryBrowserVM(IViewManager viewManager, ViewFiles viewFiles)
            : base(DialogNames.DirectoryBrowser, viewManager)
        {
            this.ViewFiles = viewFiles;
            measurementSettingsRefDefault = SettingsManager.Instance.GetSetting<MeasurementSettings>("MeasurementSettings");
            measurementSettingsRef = measurementSettingsRefDefault;
            // A new instance built from the stored setting. It reaches the setting only through
            // the assignment in DoAccept.
            measurementSettings = new MeasurementSettings(measurementSettingsRef.Setting);

            // The list is built once here from DirectoriesInfo, flattened into full paths by
            // GetNames.
            Directories = new OptionStringList(nameof(Directories), GetNames(DirectoriesInfo));
            // The initial selection is set before the handler is attached, so this assignment does
            // not run DirectoriesSelectedItemChanged.
            Directories.SelectedItem = ViewFiles.SelectedAllowedDirectoryFullName;
            Directories.SelectedItemChanged += DirectoriesSelectedItemChanged;

            RouteSelectedDirectoryChangedEvent = new RelayCommandAlways(_ => { DoRouteSelectedDirectoryChangedEvent(); });
            Refresh = new RelayCommandAlways(_ => { DoRefresh(); });

            // CanExecute reads ViewFiles.CanCreateDirectory, which callers set before showing the
            // dialog; the command parameter is turned into the new name by
            // NavigationPage.ConvertToString.
            CreateDirectoryCommand = new RelayCommand(_ => ViewFiles.CanCreateDirectory, p => { DoCreateDirectory(NavigationPage.ConvertToString(p)); });
            RenameDirectoryCommand = new RelayCommand(_ => ViewFiles.CanDeleteOrRenameDirectory, p => { DoRenameDirectory(NavigationPage.ConvertToString(p)); });
            // Deletion is not done here; it opens the separate DeleteDirectory dialog.
            DeleteDirectoryCommand = new RelayCommand(_ => ViewFiles.CanDeleteOrRenameDirectory, _ => { ViewManager.ShowDialog(DialogNames.DeleteDirectory); });

            Cancel = new RelayCommandAlways(_ => DoCancel());
            Accept = new RelayCommandAlways(_ => DoAccept());
        }

        #endregion

        #region Properties

        public ViewFiles ViewFiles { get; }

        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                // On activation the settings are reloaded only when the reference reports a
                // change. OnPropertyChanged(string.Empty) then tells bindings that every property
                // may have changed.
                base.IsActive = value;
                if (base.IsActive)
                {
                    if (measurementSettingsRef.IsChanged)
                    {
                        measurementSettingsRef.Update();
                        measurementSettings = new MeasurementSettings(measurementSettingsRef.Setting);
                    }
                    // The backing field is cleared first because the setter keeps the old value
                    // when the new one is invalid. Without this, a rejected argument would leave
                    // the previous dialog's name in place.
                    newFilename = string.Empty;
                    // A null or non-string argument gives an empty name, which skips validation
                    // and hides the file name field.
                    NewFilename = (DialogArguments as string) ?? string.Empty;
                    ShowFilename = !string.IsNullOrEmpty(NewFilename);
                    InvalidFilenameText = string.Empty;
                    OnPropertyChanged(string.Empty);
                }
            }
        }

        public SettingReference<MeasurementSettings> MeasurementSettingsRef
        {
            get { return measurementSettingsRef; }
            // Detaches from the old reference, falls back to the default on null, reloads the
            // working copy and attaches the change handler. The constructor writes the field
            // directly, so the handler is attached only once this setter runs.
            set
            {
                if (measurementSettingsRef != null)
                {
                    measurementSettingsRef.SettingChanged -= MeasurementSettings_SettingsChanged;
                }

                measurementSettingsRef = value ?? measurementSettingsRefDefault;

                if (measurementSettingsRef != null)
                {
                    measurementSettingsRef.Update();
                    measurementSettings = new MeasurementSettings(measurementSettingsRef.Setting);
                    measurementSettingsRef.SettingChanged += MeasurementSettings_SettingsChanged;
                }
            }
        }
        #region Caption String
        /// <summary>
        /// With a file name shown the dialog acts as "save as"; otherwise it uses the plain
        /// caption.
        /// </summary>
        public string Caption => ShowFilename
    ? LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.SaveAs")
    : LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.Caption");
        #endregion
        #region Filename/InvalidFilenameText
        public bool ShowFilename { get; private set; }



        private string newFilename = string.Empty;
        public string NewFilename
        {
            get { return newFilename; }
            // Null or empty clears the error and leaves the stored name unchanged. A valid name is
            // stored trimmed, so "  data " becomes "data". An invalid name sets the error text and
            // keeps the previous name. Only the two error properties are notified, not NewFilename
            // itself.
            set
            {
                InvalidFilenameText = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    if (FileSystemHelper.IsValidDirectoryName(value))
                    {
                        newFilename = value.Trim();
                    }
                    else
                    {
                        InvalidFilenameText = LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.InvalidFilename");
                    }
                }
                OnPropertyChanged(nameof(InvalidFilenameText));
                OnPropertyChanged(nameof(ShowInvalidFilenameText));
            }
        }
        public bool ShowInvalidFilenameText => !string.IsNullOrEmpty(InvalidFilenameText);
        #endregion

        #region CanDeleteOrRenameDirectory
        /// <summary>
        /// Mirrors ViewFiles; the view re-reads it when RouteSelectedDirectoryChangedEvent runs.
        /// </summary>
        public bool CanDeleteOrRenameDirectory => ViewFiles.CanDeleteOrRenameDirectory;
        #endregion

        #region Directories
        public OptionStringList Directories { get; }
        #endregion

        #region Refresh
        public ICommand Refresh { get; private set; }


        #endregion

        #region CreateDirectory
        public RelayCommand CreateDirectoryCommand { get; private set; }
        #endregion

        #region DeleteDirectory
        public RelayCommand DeleteDirectoryCommand { get; private set; }
        #endregion

        #region RenameDirectory
        public RelayCommand RenameDirectoryCommand { get; private set; }
        #endregion
        #region Cancel
        public ICommand Cancel { get; private set; }
        #endregion

        #region Accept

        public ICommand Accept { get; private set; }
        #endregion
        #region RouteSelectedDirectoryChangedEvent
        public ICommand RouteSelectedDirectoryChangedEvent { get; private set; }
        #endregion
        #endregion

        public ReadOnlyCollection<MyDirectoryInfo> DirectoriesInfo => ViewFiles.AllowedDirectories;


        #region Methods
        /// <summary>
        /// Public entry points that take the name from NewDirectoryName instead of a command
        /// parameter.
        /// </summary>
        public void CreateDirectory()
        {
            DoCreateDirectory(NewDirectoryName);
        }
        public void RenameDirectory()
        {
            DoRenameDirectory(NewDirectoryName);
        }

        /// <summary>
        /// Pre-order, depth first: each existing directory is listed before its subdirectories. A
        /// missing directory is skipped together with its whole subtree. For example, root A with
        /// children B (holding D) and C gives A, B, D, C.
        /// </summary>
        private IEnumerable<string> GetNames(IEnumerable<MyDirectoryInfo> directories)
        {
            List<string> names = new List<string>();
            foreach (MyDirectoryInfo info in directories)
            {
                if (info.Exists)
                {
                    names.Add(info.FullName);
                    var directs = info.Directories;
                    if (directs != null && directs.Count > 0)
                    {
                        names.AddRange(GetNames(info.Directories));
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Clears the allowed directories held by ViewFiles, then notifies all properties so
        /// bindings read DirectoriesInfo again.
        /// </summary>
        private void DoRefresh()
        {
            ViewFiles.ClearAllowedDirectories();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// An empty name does nothing. On failure an information window is shown, and the
        /// properties are refreshed in both cases.
        /// </summary>
        private void DoCreateDirectory(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                if (!ViewFiles.CreateNewAllowedDirectory(directory))
                {
                    ViewManager.ShowInformationWindow(LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.CreateFailed")
                        , LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.CreateFailedMessage"));
                }
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Works like DoCreateDirectory, but calls RenameAllowedDirectory and shows the rename
        /// caption on failure.
        /// </summary>
        private void DoRenameDirectory(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                if (!ViewFiles.RenameAllowedDirectory(directory))
                {
                    ViewManager.ShowInformationWindow(LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.RenameFailed")
                        , LanguageStore.LanguageStore.Instance.GetString("DirectoryBrowser.CreateFailedMessage"));
                }
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Lets the view re-evaluate whether rename and delete are available after its selection
        /// changes.
        /// </summary>
        private void DoRouteSelectedDirectoryChangedEvent()
        {
            OnPropertyChanged(nameof(CanDeleteOrRenameDirectory));
        }
        private void DirectoriesSelectedItemChanged(object? sender, EventArgs e)
        {
            // Ignores a null selection and a reselection of the current folder; if the current
            // folder is null, the selection is copied.
            if (Directories.SelectedItem != null && ViewFiles.SelectedAllowedDirectoryFullName?.Equals(Directories.SelectedItem) != true)
            {
                // Writing the selection back to ViewFiles is how the chosen folder reaches the
                // caller after the dialog closes.
                ViewFiles.SelectedAllowedDirectoryFullName = Directories.SelectedItem;
                OnPropertyChanged(string.Empty);
            }
        }
        private void DoAccept()
        {
            // Only when the caller asked for it, and a folder is selected, is the folder stored as
            // the measurement directory. The setting is then reloaded and the selection set from
            // the stored value.
            if (ViewFiles.SavePathAsLastUsedOnAccept && ViewFiles.SelectedAllowedDirectoryFullName != null)
            {
                measurementSettings.MeasurementDirectory = ViewFiles.SelectedAllowedDirectoryFullName;
                measurementSettingsRef.Setting = measurementSettings;
                measurementSettings = new MeasurementSettings(measurementSettingsRef.Setting);
                ViewFiles.SelectedAllowedDirectoryFullName = measurementSettings.MeasurementDirectory;
            }
            // The check is case-sensitive, so "report.pdf" becomes "report" (10 minus 4
            // characters) while "report.PDF" is kept. The assignment goes through the setter
            // again, so the shortened name is validated and trimmed.
            if (NewFilename.EndsWith(".pdf"))
            {
                NewFilename = NewFilename.Remove(NewFilename.Length - 4, 4);
            }
            ViewFiles.NewAllowedFilename = NewFilename;
            ViewManager.CloseDialog(true);
        }
        /// <summary>
        /// Restores the selection to the stored measurement directory and clears the file name, so
        /// the caller sees no new name after a false result.
        /// </summary>
        private void DoCancel()
        {
            ViewFiles.SelectedAllowedDirectoryFullName = measurementSettings.MeasurementDirectory;
            ViewFiles.NewAllowedFilename = string.Empty;
            ViewManager.CloseDialog(false);
        }

        /// <summary>
        /// Reloads the working copy whenever the referenced setting raises SettingChanged, then
        /// refreshes all bindings.
        /// </summary>
        private void MeasurementSettings_SettingsChanged(object? sender, EventArgs e)
        {
            MeasurementSettingsRef.Update();
            measurementSettings = new MeasurementSettings(MeasurementSettingsRef.Setting);
            OnPropertyChanged(string.Empty);
        }




        #endregion
    }
}
