/*
 * Drives the software encryption settings page. It edits a working EncryptionSettings instance
 * that Accept writes back to the shared setting reference and that Cancel or UpdateSettings
 * reload. Through UpdateAction, the chosen container location decides whether the single action
 * button creates, mounts or unmounts a container, or is hidden. AvailableSize reports free space
 * on that location's drive. The container operation and the anonymizing of all measurements run as
 * started tasks that hold IsBusyExternal true, which disables MountUnmountCreate, and errors in
 * them are shown in exception windows. Mount changes reported by EncryptedDriveManager refresh the
 * drives, sizes and action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.ViewModel.Pages.SystemSettingsSoftwareVModels
{
  public class EncryptionVM : ViewModelBase
  {
    private readonly ViewFiles viewFiles;
    private readonly ViewHis viewHis;

    /// <summary>
    /// Free space in MB on the container's drive. It is updated only when AvailableSize is read and
    /// stays 0 until then, which leaves ContainerSize with no upper limit.
    /// </summary>
    private int availableSizeInMB;
    private CurrentAction currentAction;
    private EncryptionSettings encryptionSettings;
    /// <summary>
    /// Size for a container still to be created, kept between 4 and availableSizeInMB by the
    /// ContainerSize setter.
    /// </summary>
    private int newContainerSizeInMB = 4;

    readonly SettingReference<EncryptionSettings> encryptionSettingsRef;
    private readonly EncryptedDriveManager encryptedDriveManager;

    public EncryptionVM(IViewManager viewManager, ViewFiles viewFiles, EncryptedDriveManager encryptedDriveManager, 
      SettingReference<EncryptionSettings> encryptionSettingsRef, ViewHis viewHis)
      : base(PageNames.SystemSettingsSoftwareEncryption, viewManager)
    {
      IsActive = false;

      this.viewFiles = viewFiles;
      this.encryptedDriveManager = encryptedDriveManager;
      this.encryptionSettingsRef = encryptionSettingsRef;
      this.viewHis = viewHis;
      // Edits go to this separate instance, built from the stored setting, until Accept.
      encryptionSettings = new EncryptionSettings(this.encryptionSettingsRef.Setting);

      Refresh = new RelayCommandAlways(_ => {DoRefresh();});
      MountUnmountCreate = new RelayCommand(_ => !IsBusyExternal, _ =>DoMountUnmountCreate());
      AnonymizeAll = new RelayCommandAlways(_ => {DoAnonymizeAll();});

      // Mount changes reported by the drive manager refresh this page.
      this.encryptedDriveManager.MountChangedEvent += EncryptedMountChangedEvent;

      UpdateSize();
      UpdateAction();
    }

    /// <summary>
    /// DoMountUnmountCreate builds its error-title key from these names; for example, Mount gives
    /// "SoftwareEncryption.MountErrorTitle". Renaming a member changes the key that is looked up.
    /// </summary>
    private enum CurrentAction
    {
      Invalid = 0,
      Create = 1,
      Mount = 2,
      Unmount = 3
    }

    public RelayCommandAlways Refresh { get; protected set; }
    public RelayCommand MountUnmountCreate { get; protected set; }
    public RelayCommandAlways AnonymizeAll { get; protected set; }

    public List<string> AvailableDrives => encryptedDriveManager.AvailableDrives;

    public string ContainerLocation
    {
      get => encryptionSettings.LastUsedContainerPath;
      set
      {
        // Each change re-evaluates the sizes and the action button for the new path.
        encryptionSettings.LastUsedContainerPath = value;
        UpdateSize();
        UpdateAction();
      }
    }
    public string Password
    {
      get
      {
        // Shows one '*' per password character, for example "****" for a four-character password,
        // and never the password itself.
        return new string(char.Parse("*"), encryptionSettings.Password.Length);
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException(nameof(value));
        }

        // Text made only of '*' is the getter's masked value echoed back, such as "****", and is
        // ignored. Any other text, including empty text, goes to SetPassword, which may refuse it.
        if (value.Replace("*", string.Empty).Length > 0 ||
            value.Length == 0)
        {
          bool valid = encryptionSettings.SetPassword(value);
          if (!valid)
          {
            string title = LanguageStore.Instance.GetString("SoftwareEncryption.SetPasswordErrorTitle");
            string message = LanguageStore.Instance.GetString("SoftwareEncryption.SetPasswordError");
            ViewManager.ShowInformationWindow(title, message);
          }
        }
      }
    }

    public int ContainerSize
    {
      // An existing container reports its real size; otherwise the size chosen for a new one is
      // shown.
      get => encryptedDriveManager.DoesContainerExist(ContainerLocation) ? encryptedDriveManager.GetContainerSize(ContainerLocation) : newContainerSizeInMB;
      set
      {
        newContainerSizeInMB = value;
        // Clamps to at least 4 MB and, once AvailableSize has set a free-space figure, to at most
        // that. For example, 2 gives 4, and 5000 with 1000 MB free gives 1000. A limit of 0 leaves
        // only the lower bound.
        if (newContainerSizeInMB < 4)
        {
          newContainerSizeInMB = 4;
        }
        if (availableSizeInMB > 0)
        {
          if (newContainerSizeInMB > availableSizeInMB)
          {
            newContainerSizeInMB = availableSizeInMB;
          }
        }
      }
    }

    public bool IsActionButtonVisible { get; private set; }

    public string ActionButtonText { get; private set; } = string.Empty;

    public string AvailableSize
    {
      get
      {
        string answer;
        // Only a location that exists as a directory gives a figure; anything else gives "-".
        if (Directory.Exists(ContainerLocation))
        {
          string drive = Path.GetPathRoot(ContainerLocation);
          if (drive != null)
          {
            DriveInfo info = new(drive);
            long freeSpace = info.AvailableFreeSpace;
            // Reading this property also stores the free space in MB that the ContainerSize setter
            // uses as its upper limit.
            availableSizeInMB = (int) (freeSpace / 1024 / 1024);
            answer = $"{availableSizeInMB} MB";
            // Trace: 2 GiB free gives 2048 MB, then 2097152 KB, 2048 MB and 2 GB, so the text is
            // "2048 MB (2 GB)". 500 MiB ends in the MB branch as "500 MB", 500,000 bytes gives
            // "488 KB", and 1000 bytes gives "1000 B available".
            if (freeSpace > 1024)
            {
              freeSpace /= 1024;
              if (freeSpace > 1024)
              {
                freeSpace /= 1024;
                if (freeSpace > 1024)
                {
                  freeSpace /= 1024;
                  if (freeSpace > 1024)
                  {
                    freeSpace /= 1024;
                    answer += $" ({freeSpace} TB)";
                  }
                  else
                  {
                    answer += $" ({freeSpace} GB)";
                  }
                }
                else
                {
                  answer = $"{freeSpace} MB";
                }
              }
              else
              {
                answer = $"{freeSpace} KB";
              }
            }
            else
            {
              answer = $"{freeSpace} B available";
            }
          }
          else
          {
            answer = "-";
          }
        }
        else
        {
          answer = "-";
        }
        return answer;
      }
    }

    public bool IsBusyExternal { get; private set; }
    /// <summary>
    /// True when no container exists at the location, whether or not the directory exists.
    /// </summary>
    public bool CanCreate => !encryptedDriveManager.DoesContainerExist(ContainerLocation);

    public void Accept()
    {
      // Writes back only when the working instance has changes. It then continues with a new
      // instance built from the stored setting, so later edits stay apart until the next Accept.
      if (encryptionSettings.HasChanges)
      {
        encryptionSettingsRef.Setting = encryptionSettings;
        encryptionSettings = new EncryptionSettings(encryptionSettingsRef.Setting);
      }
    }

    public void Cancel()
    {
      // Reloads the reference and copies it into the existing working instance, so the instance
      // itself is kept.
      encryptionSettingsRef.Update();
      encryptionSettings.CopyFrom(encryptionSettingsRef.Setting);
    }

    public void UpdateSettings()
    {
      // Unlike Cancel, this replaces the working instance with a new one.
      encryptionSettingsRef.Update();
      encryptionSettings = new EncryptionSettings(encryptionSettingsRef.Setting);
    }

    /// <summary>
    /// A subdirectory holding Measurement.xml is anonymized as a whole and not searched further.
    /// Any other subdirectory is searched recursively, so measurements at any depth are reached. A
    /// null directory does nothing.
    /// </summary>
    private static void DoAnonymizeDirectory(string? currMeasurementDirectory)
    {
      if (currMeasurementDirectory != null)
      {
        DirectoryInfo di = new(currMeasurementDirectory);

        foreach (DirectoryInfo d in di.GetDirectories())
        {
          string currDir = Path.Combine(currMeasurementDirectory, d.Name);
          DirectoryInfo di2 = new(currDir);

          FileInfo[] infos = di2.GetFiles("Measurement.xml");
          if (infos.Length != 0)
          {
            Measurement.Anonymize(currDir);
          }
          else if (Directory.Exists(currDir))
          {
            DoAnonymizeDirectory(currDir);
          }
        }
      }
    }

    private void UpdateDrives()
    {
      // With exactly one drive and no location chosen, that drive becomes the location; going
      // through the property setter also refreshes the sizes and the action.
      if (AvailableDrives.Count == 1 && string.IsNullOrEmpty(ContainerLocation))
      {
        ContainerLocation = AvailableDrives[0];
        OnPropertyChanged(nameof(ContainerLocation));
      }

      OnPropertyChanged(nameof(AvailableDrives));
    }

    private void UpdateSize()
    {
      OnPropertyChanged(nameof(AvailableSize));
      OnPropertyChanged(nameof(ContainerSize));
    }

    /// <summary>
    /// Picks one of four states. A missing directory hides the button (Invalid); otherwise no
    /// container offers Create, an unmounted container offers Mount and a mounted one offers
    /// Unmount.
    /// </summary>
    private void UpdateAction()
    {
      if (Directory.Exists(ContainerLocation))
      {
        if (encryptedDriveManager.DoesContainerExist(ContainerLocation))
        {
          if (encryptedDriveManager.IsContainerMounted(ContainerLocation))
          {
            currentAction = CurrentAction.Unmount;
            ActionButtonText = LanguageStore.Instance.GetString("SoftwareEncryption.Unmount");
            IsActionButtonVisible = true;
          }
          else
          {
            currentAction = CurrentAction.Mount;
            ActionButtonText = LanguageStore.Instance.GetString("SoftwareEncryption.Mount");
            IsActionButtonVisible = true;
          }
        }
        else
        {
          currentAction = CurrentAction.Create;
          ActionButtonText = LanguageStore.Instance.GetString("SoftwareEncryption.Create");
          IsActionButtonVisible = true;
        }
      }
      else
      {
        currentAction = CurrentAction.Invalid;
        ActionButtonText = LanguageStore.Instance.GetString("SoftwareEncryption.Create");
        IsActionButtonVisible = false;
      }

      OnPropertyChanged(nameof(ActionButtonText));
      OnPropertyChanged(nameof(IsActionButtonVisible));
      OnPropertyChanged(nameof(CanCreate));
    }

    private void DoRefresh()
    {
      // Drives come first because UpdateDrives may set ContainerLocation, which the size and
      // action updates then read.
      UpdateDrives();
      UpdateSize();
      UpdateAction();
    }

    private void DoMountUnmountCreate()
    {
      // The title key uses the action current at click time, while the task below reads
      // currentAction again when it runs.
      string title = LanguageStore.Instance.GetFormattedString($"SoftwareEncryption.{currentAction.ToString()}ErrorTitle");
      // Without a password, no task is started.
      if (string.IsNullOrEmpty(encryptionSettings.Password))
      {
        string message = LanguageStore.Instance.GetString("SoftwareEncryption.NoPasswordError");
        ViewManager.ShowExceptionWindow(title, message);
        return;
      }

      Task task = new(() =>
      {
        // Setting IsBusyExternal disables the button through its CanExecute; the re-query is
        // dispatched through the view manager.
        IsBusyExternal = true;
        OnPropertyChanged(nameof(IsBusyExternal));
        ViewManager.Dispatch(() => { MountUnmountCreate.OnCanExecuteChanged(); });
        // A failure of the operation itself is shown like a refused one, and the button is
        // enabled again below.
        try
        {
          switch (currentAction)
          {
            case CurrentAction.Create:
              // ContainerLocation, ContainerSize and the password are read when the task runs; a
              // false return from the drive manager gives a localized error naming the location.
              if (!encryptedDriveManager.Create(ContainerLocation, ContainerSize, encryptionSettings.Password))
              {
                string message = LanguageStore.Instance.GetFormattedString("SoftwareEncryption.CreateError", ContainerLocation);
                ViewManager.ShowExceptionWindow(title, message);
              }
              break;
            case CurrentAction.Mount:
              if (!encryptedDriveManager.Mount(ContainerLocation, encryptionSettings.Password))
              {
                string message = LanguageStore.Instance.GetFormattedString("SoftwareEncryption.MountError", ContainerLocation);
                ViewManager.ShowExceptionWindow(title, message);
              }
              break;
            case CurrentAction.Unmount:
              if (!encryptedDriveManager.Unmount(ContainerLocation))
              {
                string message = LanguageStore.Instance.GetFormattedString("SoftwareEncryption.UnmountError", ContainerLocation);
                ViewManager.ShowExceptionWindow(title, message);
              }
              break;
            case CurrentAction.Invalid:
              // Not expected.
              break;
          }
        }
        catch (Exception ex)
        {
          ViewManager.ShowExceptionWindow(title, ex.Message);
        }
        // Reached after success, refusal or an exception, so the button text matches the new
        // container state before the button is enabled again.
        UpdateAction();
        IsBusyExternal = false;
        OnPropertyChanged(nameof(IsBusyExternal));
        ViewManager.Dispatch(() => { MountUnmountCreate.OnCanExecuteChanged(); });
      });
      task.Start();
    }

    private void DoAnonymizeAll()
    {
      string title = LanguageStore.Instance.GetFormattedString("SoftwarePrivacy.AnonymizeAll", ContainerLocation);
      string message = LanguageStore.Instance.GetFormattedString("SoftwarePrivacy.AnonymizeAllConfirmation", ContainerLocation);
      message += "\n" + FactorySettings.Instance.MeasurementRootDirectory;
      // Nothing is changed unless the user confirms the message naming the measurement root
      // directory.
      if (ViewManager.ShowConfirmationWindow(title, message))
      {
        Task task = new(() =>
        {
          IsBusyExternal = true;
          OnPropertyChanged(nameof(IsBusyExternal));
          ViewManager.Dispatch(() => { MountUnmountCreate.OnCanExecuteChanged(); });
          // A failure is shown like one of a container operation, and the button is enabled again
          // below.
          try
          {
            // The steps run in order: anonymize measurements under the root, delete local files
            // through viewHis, reset the patient settings, then refresh the file sources. An
            // exception stops the remaining steps and is shown.
            DoAnonymizeDirectory(FactorySettings.Instance.MeasurementRootDirectory);
            viewHis.DeleteLocalFiles();
            SettingReference<PatientSettings> patientSettingsReference =
              SettingsManager.Instance.GetSetting<PatientSettings>(nameof(PatientSettings));
            // The new PatientSettings carries over only the name, setting type, profile flag and
            // supported applications of the current one.
            PatientSettings patientSettings = new(
              patientSettingsReference.Setting.Name,
              patientSettingsReference.Setting.SettingType,
              patientSettingsReference.Setting.IsProfileSpecific,
              patientSettingsReference.Setting.SupportedApplications);
            patientSettingsReference.Setting = patientSettings;
            viewFiles.UpdateSources();
          }
          catch (Exception ex)
          {
            ViewManager.ShowExceptionWindow(title, ex.Message);
          }
          IsBusyExternal = false;
          OnPropertyChanged(nameof(IsBusyExternal));
          ViewManager.Dispatch(() => { MountUnmountCreate.OnCanExecuteChanged(); });
        });
        task.Start();
      }
    }

    private void EncryptedMountChangedEvent(object? sender, EventArgs e)
    {
      DoRefresh();
    }
  }
}
