namespace Jalmetor.NovaScope.ViewModel.Pages.SystemSettingsSoftwareVModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Jalmetor.NovaScope.Settings;
    using Jalmetor.NovaScope.ViewModel.Navigation;
    using Jalmetor.NovaScope.ViewModel.Dialogs;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.ViewModel.Views;

    /// <summary>
    /// The viewmodel for the system company info views.
    /// </summary>
    public class CompanyInfoVM : ViewModelBase
    {
        private const string DefaultLogoUri = "Jalmetor.NovaScope.ViewModel.Resources.LogoRALVIDOR.png";
        private readonly SettingReference<CompanySettings> companySettingsRef;
        private CompanySettings companySettings;
        private string logoDir = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyInfoVM"/> class.
        /// </summary>
        /// <param name="viewManager">The model instance re.</param>
        /// <param name="viewFiles">Reference to view files.</param>
        public CompanyInfoVM(IViewManager viewManager, ViewFiles viewFiles)
            : base(PageNames.SystemSettingsSoftwareCompanyInfo, viewManager)
        {
            this.ViewFiles = viewFiles;
            // Setting LogoDir strips a trailing backslash, so the folder is always stored without
            // one. The refresh then adds it back.
            this.LogoDir = "C:";
            this.companySettingsRef = SettingsManager.Instance.GetSetting<CompanySettings>("CompanySettings");
            // Edits go to a working copy and reach the shared setting only in Accept.
            this.companySettings = new CompanySettings(this.companySettingsRef.Setting);
            this.Browse = new RelayCommand(
                _ => this.IsActive,
                _ => this.DoBrowse());
            this.SetSelectedImageAsLogo = new RelayCommand(
                _ => this.IsActive,
                _ => this.DoSetSelectedImageAsLogo());
            this.ReturnToDefaultLogo = new RelayCommand(
                _ => this.IsActive,
                _ => this.DoReturnToDefaultLogo());

            // If no logo file exists, the default is written at construction, so activation always
            // finds a file to load.
            if(!File.Exists(Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png")))
            {
                this.SaveDefaultImage();
            }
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
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole file at once and releases it, so SaveImage can
                    // overwrite CompanyLogo.png later.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png"), UriKind.RelativeOrAbsolute);
                    bi.EndInit();
                    this.CurrentLogo = bi;
                    this.ShowSuccessMessage = false;
                    this.DoRefreshAvailableImages();

                    this.SetSelectedImageAsLogo.OnCanExecuteChanged();
                    this.ReturnToDefaultLogo.OnCanExecuteChanged();
                }
                else
                {
                    this.CurrentLogo = null;
                    // Clearing these on deactivate drops the loaded images. They are rebuilt on
                    // the next activation.
                    this.AvailableImages = null;

                    this.OnPropertyChanged("CurrentLogo");
                    this.OnPropertyChanged("AvailableImages");
                }
            }
        }

        /// <summary>
        /// Gets the browse command.
        /// </summary>
        public RelayCommand Browse { get; private set; }

        /// <summary>
        /// Gets the command for the "use selected as logo" button.
        /// </summary>
        public RelayCommand SetSelectedImageAsLogo { get; }

        /// <summary>
        /// Gets the return to default logo button.
        /// </summary>
        public RelayCommand ReturnToDefaultLogo { get; }

        /// <summary>
        /// Gets the list of the available images in the chosen directory.
        /// </summary>
        public OptionStringList AvailableImages { get; private set; }

        /// <summary>
        /// Gets a value indicating whether it shows the success message on the UI.
        /// </summary>
        public bool ShowSuccessMessage { get; private set; }

        /// <summary>
        /// Gets or sets the currentlogo.
        /// </summary>
        public BitmapImage CurrentLogo { get; private set; }

        /// <summary>
        /// Gets the file viewer.
        /// </summary>
        public ViewFiles ViewFiles { get; }

        /// <summary>
        /// Gets a value indicating whether an image is selected.
        /// </summary>
        public bool IsImageSelected
        {
            get
            {
                return this.AvailableImages != null && this.AvailableImages.SelectedItem != null;
            }
        }

        /// <summary>
        /// Gets or sets the logo dir.
        /// </summary>
        private string LogoDir
        {
            get
            {
                return this.logoDir;
            }

            set
            {
                this.logoDir = value;

                // Only a single trailing backslash is removed. For example, "C:\" becomes "C:".
                if (this.logoDir.EndsWith("\\"))
                {
                    this.logoDir = this.logoDir.Remove(this.logoDir.Length - 1, 1);
                }
            }
        }

        /// <summary>
        /// Gets or sets the company name.
        /// </summary>
        public string CompanyName
        {
            get
            {
                return this.companySettings.CompanyName;
            }

            set
            {
                this.companySettings.CompanyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name that appears to just below of company name on top of the page.
        /// </summary>
        public string DepartmentName
        {
            get
            {
                return this.companySettings.DepartmentName;
            }

            set
            {
                this.companySettings.DepartmentName = value;
            }
        }

        /// <summary>
        /// Called if the view is accepted.
        /// </summary>
        public void Accept()
        {
            if (this.companySettings.HasChanges)
            {
                // After assigning, a fresh copy is taken so later edits do not change the stored
                // setting object.
                this.companySettingsRef.Setting = this.companySettings;
                this.companySettings = new CompanySettings(this.companySettingsRef.Setting);
            }
        }

        /// <summary>
        /// Called if the view is canceld.
        /// </summary>
        public void Cancel()
        {
            this.companySettingsRef.Update();
            // Reloads the stored values into the working copy, which throws away unsaved edits.
            this.companySettings.CopyFrom(this.companySettingsRef.Setting);
        }

        /// <summary>
        /// Update the reference.
        /// </summary>
        public void UpdateSettings()
        {
           this.companySettingsRef.Update();
           this.companySettings = new CompanySettings(this.companySettingsRef.Setting);
        }

        /// <summary>
        /// Opens a file selection window.
        /// </summary>
        private void DoBrowse()
        {
            this.ViewFiles.LocationAccess = (FactorySettings.Instance.IsNovaScopeApplication) ? ELocationAccess.AllowLocal : ELocationAccess.AllowLocal;
            this.ViewFiles.CanCreateDirectory = false;
            this.ViewFiles.SavePathAsLastUsedOnAccept = false;
            this.ViewFiles.ShowMeasurements = false;
            this.ViewFiles.ShowLicenseFiles = false;
            this.ViewFiles.ClearAllowedDirectories();
            this.ViewFiles.SelectedAllowedDirectoryFullName = this.LogoDir;

            if (this.ViewManager.ShowDialog(DialogNames.DirectoryBrowser))
            {
                this.LogoDir = this.ViewFiles.SelectedAllowedDirectoryFullName;
                this.DoRefreshAvailableImages();
            }
        }

        /// <summary>
        /// Function that returns the directory contents based on directory filename.
        /// </summary>
        private void DoRefreshAvailableImages()
        {
            List<string> names = new List<string>();
            // The filter matches on name endings only, without a dot. For example, "notpng" would
            // also match.
            names =
                Directory.GetFiles(this.LogoDir + "\\", "*.*")
                    .Where(
                        file =>
                            file.EndsWith("jpg", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("png", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("bmp", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("tif", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("tiff", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("ico", StringComparison.OrdinalIgnoreCase)
                            || file.EndsWith("gif", StringComparison.OrdinalIgnoreCase))
                    .ToList();

            // The handler is detached from the old list before it is replaced, so the discarded
            // list holds no handler.
            if (this.AvailableImages != null)
            {
                this.AvailableImages.SelectedItemChanged -= this.AvailableImages_SelectedItemChanged;
            }

            this.AvailableImages = new OptionStringList("AvailableImages", new List<string>(names));
            this.AvailableImages.SelectedItemChanged += this.AvailableImages_SelectedItemChanged;
            this.ShowSuccessMessage = false;
            // An empty property name tells bindings that every property changed.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// When AvailableImages_SelectedItemChanged changes it show sucess message is hidden.
        /// </summary>
        private void AvailableImages_SelectedItemChanged(object sender, EventArgs e)
        {
            this.ShowSuccessMessage = false;
            this.OnPropertyChanged("ShowSuccessMessage");
        }

        /// <summary>
        /// Set selected image as the shown logo.
        /// </summary>
        private void DoSetSelectedImageAsLogo()
        {
            // If the selected file no longer exists, the list is refreshed instead.
            if (this.AvailableImages != null && File.Exists(this.AvailableImages.SelectedItem))
            {
                try
                {
                    this.SaveImage(this.AvailableImages.SelectedItem);
                    this.ShowSuccessMessage = true;
                    this.OnPropertyChanged(string.Empty);
                }
                catch (Exception exception)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "Saving company logo failed. File = '{0}'. Exception: {1}", this.AvailableImages.SelectedItem, exception.Message);
                    this.ShowSuccessMessage = false;
                    this.OnPropertyChanged("ShowSuccessMessage");
                }
            }
            else
            {
                this.DoRefreshAvailableImages();
            }
        }

        /// <summary>
        /// Returns the logo to the default one.
        /// </summary>
        private void DoReturnToDefaultLogo()
        {
            try
            {
                this.SaveDefaultImage();
                this.ShowSuccessMessage = true;
                this.OnPropertyChanged(string.Empty);
            }
            catch (Exception exception)
            {
                Logger.Error(CultureInfo.InvariantCulture, "Saving default company logo failed. File = '{0}'. Exception: {1}", DefaultLogoUri, exception.Message);
                this.ShowSuccessMessage = false;
                this.OnPropertyChanged("ShowSuccessMessage");
            }
        }

        /// <summary>
        /// Use the default logo from the embedded resources as the logo.
        /// </summary>
        private void SaveDefaultImage()
        {
            // Copy the file to prevent security issue when downloading the logo.
            string path = Path.Combine(Path.GetTempPath(), "LogoRALVIDOR.png");
            // The resource is copied to a temp file first, so SaveImage can load it from a file
            // path.
            this.WriteResourceToFile(DefaultLogoUri, path);
            this.SaveImage(path);
        }

        /// <summary>
        /// Save a image to the right dir.
        /// </summary>
        /// <param name="location">The location where the image is.</param>
        private void SaveImage(string location)
        {
            // Load the image and encode it with DecodePixelHeight
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(location, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            // The first load only finds the orientation. The second decodes the longer side to 400
            // pixels, keeping the aspect ratio; for example, 1200x600 becomes 400x200.
            bool isWiderThanHigher = bi.Width > bi.Height;

            bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(location, UriKind.RelativeOrAbsolute);

            if (isWiderThanHigher)
            {
                bi.DecodePixelWidth = 400;
            }
            else
            {
                bi.DecodePixelHeight = 400;
            }

            bi.EndInit();

            BitmapFrame tempImage =  BitmapFrame.Create(bi);

            // The shown logo is updated before the file is written.
            this.CurrentLogo = bi;
            // FileMode.Create overwrites any existing logo.
            FileStream stream = new FileStream(Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png"), FileMode.Create);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bi));
            encoder.Save(stream);
            stream.Close();
            stream.Dispose();
        }

        /// <summary>
        /// Write the contents of a resource to a file.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="fileName">The destination file name.</param>
        public void WriteResourceToFile(string resourceName, string fileName)
        {
            using (var resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    // A missing resource still leaves an empty destination file, because the
                    // stream is created before this check.
                    if (resource == null)
                    {
                        return;
                    }

                    resource.CopyTo(file);
                }
            }
        }
    }
}
