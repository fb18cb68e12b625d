/*
 * Base class for the export dialogs. It picks a target directory and flags an export request in
 * ViewFiles. Each subclass supplies its own request step through DoSpecificExport. The export runs
 * elsewhere, and this class only reflects ViewFiles' ExportState, status and progress through
 * UpdateUI. Browse takes one of two paths. The first configures ViewFiles and opens the in-app
 * DirectoryBrowser dialog. The second opens a Windows Forms folder dialog and accepts the folder
 * only if the current user's access rules grant the needed rights.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public abstract class ExportDialogVM : ViewModelBase
    {
        /// <summary>
        /// A single access rule for the user or one of the user's groups must grant all of these
        /// bits. Rights spread over several rules are not added together by the check in DoBrowse.
        /// </summary>
        private const FileSystemRights NeededDirectoryRights = FileSystemRights.ListDirectory | FileSystemRights.CreateFiles |
            FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
            FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions;

        protected ExportDialogVM(string pageName, IViewManager viewManager, ViewFiles viewFiles)
                     : base(pageName, viewManager)
        {
            ViewFiles = viewFiles;
            // Browse and Close are disabled while an export is in progress. Export and ExportRaw
            // also need ExportPath to exist on disk.
            Browse = new RelayCommand(_ => !IsExportBusy, _ => DoBrowse());
            Export = new RelayCommand(_ => CanExport, _ => DoExport());
            ExportRaw = new RelayCommand(_ => CanExport, _ => DoExport(true));
            Close = new RelayCommand(_ => !IsExportBusy, _ => DoClose());
        }

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                base.IsActive = value;
                // Outside the NovaScope application, every activation resets the export path to
                // ViewFiles.LocalPath.
                if (base.IsActive && !FactorySettings.Instance.IsNovaScopeApplication)
                {
                    ViewFiles.ExportPath = ViewFiles.LocalPath;
                }
            }
        }

        public RelayCommand Browse { get; protected set; }
        public RelayCommand Export { get; protected set; }
        public RelayCommand ExportRaw { get; protected set; }
        public RelayCommand Close { get; protected set; }
        public ViewFiles ViewFiles { get; }
        public string RootedExportDirectory => ViewFiles.RootedExportDirectory;
        public bool IsExportBusy => ViewFiles.ExportState == ERequestState.InProgress;
        /// <summary>
        /// Checks the file system each time it is evaluated.
        /// </summary>
        public bool CanExport => (!IsExportBusy && Directory.Exists(ViewFiles.ExportPath));

        public string ExportStatus => ViewFiles.ExportStatus;
        public string ExportProgress
        {
            get
            {
                // The progress text gets a label for the kind of export, for example the raw label
                // text + " : " + "40%". It is empty while no progress is reported.
                if (string.IsNullOrEmpty(ViewFiles.ExportProgress))
                {
                    return string.Empty;
                }
                else
                {
                    if (ViewFiles.ExportRaw == false)
                    {
                        return LanguageStore.Instance.GetString("Button.ExportDataB2B") + " : " + ViewFiles.ExportProgress;
                    }
                    else
                    {
                        return LanguageStore.Instance.GetString("Button.ExportDataRaw") + " : " + ViewFiles.ExportProgress;
                    }
                }
            }
        }
        protected internal override void UpdateUI()
        {
            // Each CanExecuteChanged raise is passed through ViewManager.Dispatch; the status
            // properties are notified directly.
            ViewManager.Dispatch(() => Browse.OnCanExecuteChanged());
            ViewManager.Dispatch(() => Close.OnCanExecuteChanged());
            ViewManager.Dispatch(() => Export.OnCanExecuteChanged());
            ViewManager.Dispatch(() => ExportRaw.OnCanExecuteChanged());
            OnPropertyChanged(nameof(IsExportBusy));
            OnPropertyChanged(nameof(ExportStatus));
            OnPropertyChanged(nameof(ExportProgress));
        }
        /// <summary>
        /// Order matters: the raw flag is set first, then the subclass request runs, and only then
        /// is the state set to Requested, so the request is complete before it is flagged.
        /// </summary>
        protected void DoExport(bool raw = false)
        {
            ViewFiles.ExportRaw = raw;
            DoSpecificExport();
            ViewFiles.ExportState = ERequestState.Requested;
            // Refreshes the commands and status text right after the request is flagged.
            UpdateUI();
        }

        private void DoClose()
        {
            // Resets the export state in ViewFiles before closing with a false result.
            ViewFiles.ResetExport();
            ViewManager.CloseDialog(false);
        }
        /// <summary>
        /// Called by DoExport after ViewFiles.ExportRaw is set and before the state becomes
        /// Requested.
        /// </summary>
        protected abstract void DoSpecificExport();


        private void DoBrowse()
        {
            // In-app path: the flags are set before showing the dialog. SavePathAsLastUsedOnAccept
            // is false so that picking an export folder does not overwrite the measurement
            // directory in DirectoryBrowserVM.DoAccept.
            if (FactorySettings.Instance.IsNovaScopeApplication && (ApplicationType.TypeOfApplication != EApplicationType.LicenseManager))
            {
                ViewFiles.LocationAccess = ELocationAccess.AllowRemoteAndNetwork;
                ViewFiles.ShowMeasurements = false;
                ViewFiles.ShowLicenseFiles = false;
                ViewFiles.CanCreateDirectory = true;
                ViewFiles.SavePathAsLastUsedOnAccept = false;
                ViewFiles.ClearAllowedDirectories();
                ViewFiles.SelectedAllowedDirectoryFullName = ViewFiles.ExportPath;
                if (ViewManager.ShowDialog(DialogNames.DirectoryBrowser))
                {
                    // Only an accepted dialog changes ExportPath, and the change is posted through
                    // Dispatch.
                    Dispatch(() =>
                    {
                        ViewFiles.ExportPath = ViewFiles.SelectedAllowedDirectoryFullName;
                    });
                }
            }
            else
            {
                using var dlg = new FolderBrowserDialog();
                dlg.SelectedPath = ViewFiles.ExportPath;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var caption = LanguageStore.Instance.GetString("SelectDirectory.Caption");
                    string message;
                    try
                    {
                        var acl = new DirectoryInfo(dlg.SelectedPath).GetAccessControl();//User can not access directory contents..
                        bool canUseDirectory = false;
                        if (acl != null)
                        {
                            // Gets explicit and inherited rules with their identities as
                            // NTAccount; each is translated to a SecurityIdentifier below for
                            // comparison.
                            var AccessRuleCollection = acl.GetAccessRules(true, true, typeof(NTAccount));
                            if (AccessRuleCollection != null)
                            {
                                var currentUserIdentity = WindowsIdentity.GetCurrent();
                                if (currentUserIdentity.User == null)
                                {
                                    Logger.Error($"{nameof(ExportDialogVM)}.{nameof(DoBrowse)}: currentUserIdentity.user was null");
                                    // This exception is not caught by the handler below, so it
                                    // leaves DoBrowse.
                                    throw new NullReferenceException($"{nameof(ExportDialogVM)}.{nameof(DoBrowse)}: currentUserIdentity.user was null");
                                }
                                // Holds the user's own SID and the SIDs of the user's groups, so a
                                // rule granted through a group also counts.
                                var identityReferences = new System.Collections.Generic.List<SecurityIdentifier>() { currentUserIdentity.User };
                                foreach (SecurityIdentifier item in currentUserIdentity.Groups ?? new IdentityReferenceCollection())
                                {
                                    identityReferences.Add(item);
                                }

                                foreach (FileSystemAccessRule item in AccessRuleCollection)
                                {
                                    if (identityReferences.Contains<IdentityReference>(item.IdentityReference.Translate(typeof(SecurityIdentifier))))
                                    {
                                        // Every needed bit must be set in the rule. A rule
                                        // granting FullControl passes, while one granting only
                                        // Read lacks CreateFiles and fails.
                                        if ((NeededDirectoryRights & item.FileSystemRights) == NeededDirectoryRights)
                                        {
                                            canUseDirectory = true;
                                            break;
                                        }
                                    }
                                }
                                // ExportPath changes only when a matching rule was found;
                                // otherwise the previous path is kept.
                                if (canUseDirectory)
                                {
                                    ViewFiles.ExportPath = dlg.SelectedPath;
                                }
                                OnPropertyChanged(nameof(Directory));
                            }
                        }
                        // Also reached when the ACL or its rule collection is null, because
                        // canUseDirectory is still false.
                        if (!canUseDirectory)
                        {
                            message = LanguageStore.Instance.GetString("SelectDirectory.NoReadOrWriteRights");
                            ViewManager.ShowInformationWindow(caption, message);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Raised when reading the ACL is refused; the export path stays unchanged.
                        message = LanguageStore.Instance.GetString("SelectDirectory.NoAccess");
                        ViewManager.ShowInformationWindow(caption, message);
                    }
                }
            }
            // Notified on every path, including a cancelled dialog.
            OnPropertyChanged(nameof(RootedExportDirectory));
        }
    }
}
