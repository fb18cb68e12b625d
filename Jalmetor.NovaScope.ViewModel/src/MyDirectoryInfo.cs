namespace Jalmetor.NovaScope.ViewModel;

using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

/// <summary>
/// A View Model wrapper class for the standard .Net DirectoryInfo class
/// </summary>
public class MyDirectoryInfo : INotifyPropertyChanged
{
    /// <summary>
    /// LazyLoadChildren is not read; the lazy loading is controlled by areChildrenLoaded and
    /// recursionDepth.
    /// </summary>
    private const bool LazyLoadChildren = true;

    private readonly string rootName = string.Empty;
    private readonly DirectoryInfo? dirInfo;
    private readonly MyDirectoryInfo? parent;
    private readonly bool showMeasurements = true;
    private readonly bool showLicenseFiles;

    private bool areChildrenLoaded;
    private List<MyDirectoryInfo> children = new List<MyDirectoryInfo>();
    private bool isExpanded;
    private bool isSelected;

    private int nrOfMeasurements;
    private int recursionDepth;
    private Stopwatch stopWatch = new Stopwatch();

    /// <summary>
    /// Initializes a new instance of the <see cref="MyDirectoryInfo"/> class.
    /// </summary>
    /// <param name="dirPath">The directory path.</param>
    /// <param name="rootName">The visible name for a the root of the directory span (e.g. "My Computer")</param>
    /// <param name="showMeasurements">If true, then measurements is counted an the child nodes is expanded</param>
    /// <param name="showLicenseFiles">If true, only license files are shown</param>
    public MyDirectoryInfo(string dirPath, string rootName, bool showMeasurements, bool showLicenseFiles)
        : this(new DirectoryInfo(dirPath), null, rootName, showMeasurements, showLicenseFiles, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MyDirectoryInfo"/> class.
    /// </summary>
    /// <param name="dirInfo">The directory info.</param>
    /// <param name="rootName">The visible name for a the root of the directory span (e.g. "My Computer")</param>
    /// <param name="showMeasurements">If true, then measurements is counted an the child nodes is expanded</param>
    /// <param name="showLicenseFiles">If true, only license files are shown</param>
    public MyDirectoryInfo(DirectoryInfo dirInfo, string rootName, bool showMeasurements, bool showLicenseFiles)
        : this(dirInfo, null, rootName, showMeasurements, showLicenseFiles, 0)
    {
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the associated directory exist on the file system.
    /// </summary>
    public bool Exists => this.dirInfo?.Exists ?? false;

    /// <summary>
    /// Gets the visible name for the directory
    /// </summary>
    public string Name => this.parent == null ? this.rootName : this.dirInfo?.Name ?? string.Empty;

    /// <summary>
    /// Full path to the directory in the file system.
    /// </summary>
    public string FullName => this.dirInfo?.FullName ?? string.Empty;

    /// <summary>
    /// The number of sub directories in associated <see cref="MyDirectoryInfo"/> object
    /// </summary>
    public int DirectoryCount
    {
        get
        {
            int dirs = 0;
            try
            {
                dirs = this.dirInfo?.GetDirectories().Length ?? 0;
            }
            catch (UnauthorizedAccessException)
            {
            }

            // Measurement folders are counted in MeasurementCount but leave out of the child list,
            // so they are subtracted here; an unreadable directory can give a negative result.
            return dirs - this.MeasurementCount;
        }
    }

    /// <summary>
    /// Returns the number of directories that contains valid .nsc files (measurements)
    /// </summary>
    public int MeasurementCount => this.nrOfMeasurements;

    /// <summary>
    /// Gets the count of files which are directly in this directory, returns null if the directory does not exist
    /// </summary>
    public int? FileCount => this.dirInfo?.GetFiles().Length;

    /// <summary>
    /// Returns the label of a specific directory, including the number of measurements
    /// </summary>
    public string NameAndCount
    {
        get
        {
            int filesNumber = this.SpecialFileCount;

            if (filesNumber > 0)
            {
                if (this.showMeasurements)
                {
                    // A single measurement gets no plural "s"; 2 gives "(2 measurements)".
                    return string.Format(CultureInfo.CurrentCulture, "{0} ({1} measurement{2})", this.Name, filesNumber, filesNumber > 1 ? "s" : string.Empty);
                }

                if (this.showLicenseFiles)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0} ({1} license file{2})", this.Name, filesNumber, filesNumber > 1 ? "s" : string.Empty);
                }
            }

            return this.Name;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="MyDirectoryInfo"/> is expanded.
    /// </summary>
    public bool IsExpanded
    {
        get { return this.isExpanded; }

        set
        {
            if (this.isExpanded != value)
            {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }

            // Expand all the way up to the root.
            if (this.isExpanded && this.parent != null)
            {
                // Expanding a node sets IsExpanded on each ancestor in turn, up to the root.
                this.parent.IsExpanded = true;
            }

            // Lazy load the child items, if necessary.
            if (!this.areChildrenLoaded)
            {
                // recursionDepth is lowered before loading, and children inherit it through the
                // constructor, which adds one back.
                if (this.recursionDepth > 0)
                {
                    this.recursionDepth--;
                }

                // The children load on the first setter call whether the node is opened or closed;
                // after that they are loaded only by ReloadDirectories.
                this.LoadChildren();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="MyDirectoryInfo"/> is selected.
    /// </summary>
    public bool IsSelected
    {
        get { return this.isSelected; }

        set
        {
            if (this.isSelected != value)
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
    }

    /// <summary>
    /// Gets the child directory object collection
    /// </summary>
    public ReadOnlyCollection<MyDirectoryInfo> Directories
    {
        get
        {
            // A new wrapper is returned on each call; it reflects the list only until LoadChildren
            // replaces it.
            return new ReadOnlyCollection<MyDirectoryInfo>(this.children);
        }
    }

    /// <summary>
    /// Gets the number of files that are relevant for this directory.
    /// If this is a measurement directory, the number of measurements, if this is a license file directory the number of license files and otherwise -1
    /// </summary>
    public int SpecialFileCount
    {
        get
        {
            if (this.showMeasurements)
            {
                return this.nrOfMeasurements;
            }

            // In license mode the count is the .V2C files directly in the folder, and -1 for the
            // placeholder node; in any other mode it is 0.
            return this.showLicenseFiles ? this.dirInfo?.GetFiles("*.V2C").Length ?? -1 : 0;
        }
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// Find the selected directory for this directory or one of its child directories
    /// </summary>
    /// <param name="myDirInfoObjects">The directory to check</param>
    /// <returns>The directory object that is selected, or null if no directory is selected</returns>
    public static MyDirectoryInfo? FindSelectedDirectory(ReadOnlyCollection<MyDirectoryInfo> myDirInfoObjects)
    {
        foreach (MyDirectoryInfo mydir in myDirInfoObjects)
        {
            if (mydir.IsSelected)
            {
                return mydir;
            }

            // Only expanded nodes are searched, so a selected node below a collapsed parent is not
            // found.
            if (mydir != null && mydir.IsExpanded && mydir.Directories != null)
            {
                MyDirectoryInfo? selectedDirectory = FindSelectedDirectory(mydir.Directories);
                if (selectedDirectory != null)
                {
                    return selectedDirectory;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Deselect all the directories
    /// </summary>
    /// <param name="myDirInfoObjects">The directory to deselect</param>
    public static void DeselectAll(ReadOnlyCollection<MyDirectoryInfo> myDirInfoObjects)
    {
        foreach (MyDirectoryInfo mydir in myDirInfoObjects)
        {
            if (mydir.IsSelected)
            {
                mydir.IsSelected = false;
            }

            if (mydir.IsExpanded)
            {
                // Only expanded branches are visited, matching what FindSelectedDirectory
                // searches.
                DeselectAll(mydir.Directories);
            }
        }
    }

    /// <summary>
    /// Select a full directory path including all subdirectories
    /// </summary>
    /// <param name="rootDirectories">The relevant root directories</param>
    /// <param name="fullDirectoryPath">The full path to select</param>
    public static void SelectPath(ReadOnlyCollection<MyDirectoryInfo> rootDirectories, string fullDirectoryPath)
    {
        DeselectAll(rootDirectories);

        if (string.IsNullOrEmpty(fullDirectoryPath))
        {
            return;
        }

        MyDirectoryInfo? rootDirectory = null;
        var directoryInfoToSelect = new List<DirectoryInfo>();
        // A bare drive such as "C:" gets a separator so it means the drive root and not the
        // current directory on that drive.
        DirectoryInfo directoryInfo = new DirectoryInfo(fullDirectoryPath.EndsWith(":", StringComparison.Ordinal) ? fullDirectoryPath + Path.DirectorySeparatorChar : fullDirectoryPath);

        // Walks up from the target, collecting each level, until a directory equal to one of the
        // roots is found; if none matches, the walk goes past the filesystem root, and
        // rootDirectory stays null so nothing is selected.
        while (directoryInfo != null)
        {
            IEnumerable<MyDirectoryInfo> matchingRoots = rootDirectories.Where(allowedDir => string.Compare(allowedDir.FullName, directoryInfo.FullName, StringComparison.OrdinalIgnoreCase) == 0);

            if (matchingRoots.Any())
            {
                rootDirectory = matchingRoots.First();
                break;
            }

            directoryInfoToSelect.Add(directoryInfo);
            directoryInfo = directoryInfo.Parent!;
        }

        // Expand the selected directories
        directoryInfoToSelect.Reverse();
        // The list is reversed so that expansion proceeds from just below the root down to the
        // target.
        SelectDirectoryInfo(rootDirectory, directoryInfoToSelect);
    }

    /// <summary>
    /// Get only directories in the specific DirectoryInfo; this includes recursion to look at sub directories
    /// </summary>
    /// <param name="dataPath">The path to look for directories at</param>
    /// <param name="countMeasurements">If true then the files ending with .nsc are included in the output and also counted</param>
    /// <returns>Collection of DirectoryInfo objects, possibly containing subdirectories</returns>
    public static Collection<DirectoryInfo> GetDirectories(string dataPath, bool countMeasurements = false)
    {
        int dummy;
        return GetDirectories(new DirectoryInfo(dataPath), out dummy, countMeasurements);
    }

    /// <summary>
    /// Reload the directories which are descendants of the <see cref="MyDirectoryInfo"/> object
    /// </summary>
    public void ReloadDirectories()
    {
        this.LoadChildren();
    }

    /// <summary>
    /// Creates a new sub-directory below a <see cref="MyDirectoryInfo"/> object.
    /// </summary>
    /// <param name="name">The desired name of the new sub-directory</param>
    /// <returns>True if successfully created</returns>
    public bool CreateDirectory(string name)
    {
        bool created = false;

        name = name.Trim();

        if (FileSystemHelper.IsValidDirectoryName(name))
        {
            try
            {
                if (Path.IsPathRooted(name))
                {
                    // For a rooted input only its directory part is kept before it is joined below
                    // this node.
                    name = Path.GetDirectoryName(name) ?? string.Empty;
                }

                string fullPath = Path.Combine(this.FullName, name);

                // if the directory already exists, do nothing and return true
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);

                    // redo the directory browser and go ahead and open and select the new folder
                    this.ReloadDirectories();
                }

                this.IsExpanded = true;
                this.IsSelected = false;

                // Full paths are normalized and compared without regard to case so that
                // differences in separators or case still find the node.
                MyDirectoryInfo? tempDI = this.Directories.FirstOrDefault(dir => string.Equals(dir.FullName, new DirectoryInfo(fullPath).FullName, StringComparison.OrdinalIgnoreCase));
                if (tempDI != null)
                {
                    tempDI.IsSelected = true;
                    created = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Info(CultureInfo.InvariantCulture, "MyDirectoryInfo: CreateDirectory caused an exception: {0}", ex.ToString());
            }
        }

        return created;
    }

    /// <summary>
    /// Rename the selected directory below a <see cref="MyDirectoryInfo"/> object
    /// </summary>
    /// <param name="name">The new name of the selected directory</param>
    /// <returns>True if successfully renamed</returns>
    public bool RenameDirectory(string name)
    {
        bool renamed = false;

        name = name.Trim();

        if (FileSystemHelper.IsValidDirectoryName(name))
        {
            try
            {
                if (Path.IsPathRooted(name))
                {
                    name = Path.GetDirectoryName(name) ?? string.Empty;
                }

                // Trailing separators and spaces are trimmed so that GetParent returns the real
                // parent and not the folder itself.
                string parentFullName = Directory.GetParent(this.FullName.TrimEnd(' ', '\\', '/'))?.FullName ?? string.Empty;
                string target = Path.Combine(parentFullName, name);

                // rename the directory when the new name is not already in use
                if (!Directory.Exists(target))
                {
                    this.dirInfo?.MoveTo(target);

                    // redo the directory browser and go ahead and open and select the new folder
                    this.ReloadDirectories();

                    // Success is judged by whether the target exists after the move, not by
                    // whether MoveTo returned.
                    renamed = Directory.Exists(target);
                }

                this.IsExpanded = true;
                this.IsSelected = true;
            }
            catch (Exception ex)
            {
                Logger.Info(CultureInfo.InvariantCulture, "MyDirectoryInfo: RenameDirectory caused an exception: {0}", ex.ToString());
            }
        }

        return renamed;
    }

    /// <summary>
    /// Deletes this <see cref="T:MyDirectoryInfo"/>.
    /// </summary>
    /// <param name="recursive">Indicates, if all child directories also should be deleted</param>
    public void Delete(bool recursive)
    {
        this.dirInfo?.Delete(recursive);

        // Reload this (parent) directory to make sure the list of directories is updated
        this.parent?.ReloadDirectories();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return this.FullName;
    }

    /// <summary>
    /// Returns all directories in the specified folder and also the number of NSC files in those directories
    /// </summary>
    /// <param name="dirInfo">The folder to scan</param>
    /// <param name="nrOfMeasurements">Outputs the total number of measurement (NSC files) in the directories</param>
    /// <param name="countMeasurements">If true directories that are measurement directories will be counted and not returned in the result</param>
    /// <returns>The DirectoryInfo objects representing child directories (excluding measurement directories if countMeasurements is true)</returns>
    private static Collection<DirectoryInfo> GetDirectories(DirectoryInfo dirInfo, out int nrOfMeasurements, bool countMeasurements)
    {
        nrOfMeasurements = 0;

        var directories = new Collection<DirectoryInfo>();
        var stopwatch = new Stopwatch();

        if (dirInfo != null && dirInfo.Exists == true)
        {
            stopwatch.Restart();

            try
            {
                DirectoryInfo[] subDirInfos = dirInfo.GetDirectories();
                if (countMeasurements)
                {
                    // The .nsc archives count as measurements in this folder, alongside
                    // measurement subfolders.
                    nrOfMeasurements += dirInfo.GetFiles("*.nsc").Length;
                }

                foreach (DirectoryInfo subDirInfo in subDirInfos)
                {
                    // Exclude hidden/system directories
                    #pragma warning disable S2589 // Boolean expressions should not be gratuitous
                    if (ApplicationType.TypeOfApplication == EApplicationType.Adding && subDirInfo.Attributes.HasFlag(FileAttributes.System))
                        #pragma warning restore S2589 // Boolean expressions should not be gratuitous
                    {
                        continue;
                    }

                    if ((ApplicationType.TypeOfApplication != EApplicationType.Adding) &&
                        (subDirInfo.Attributes.HasFlag(FileAttributes.Hidden) || subDirInfo.Attributes.HasFlag(FileAttributes.System)))
                    {
                        continue;
                    }

                    if (!countMeasurements)
                    {
                        directories.Add(subDirInfo);
                    }
                    else
                    {
                        // Outside the measurement application only accessible directories are listed, without measurement tests
                        if (!FactorySettings.Instance.IsNovaScopeApplication || ApplicationType.TypeOfApplication == EApplicationType.Adding)
                        {
                            // This is trying to count the access denied directories
                            try
                            {
                                // This is an expensive test
                                subDirInfo.GetAccessControl();
                                directories.Add(subDirInfo);
                                continue;
                            }
                            #pragma warning disable ERP022 // Unobserved exception in a generic exception handler
                            catch (UnauthorizedAccessException)
                            #pragma warning restore ERP022 // Unobserved exception in a generic exception handler
                            {
                                continue;
                            }
                        }

                        // Test for a marked valid measurement directory
                        if (MeasurementDirectory.IsValidMeasurementDirectory(subDirInfo.FullName))
                        {
                            nrOfMeasurements++;
                        }
                        else if (!MeasurementDirectory.IsInvalidMeasurementDirectory(subDirInfo.FullName))
                        {
                            // Test a new potential measurement directory
                            var measurement = MeasurementFile.CreateFrom(Path.Combine(subDirInfo.FullName, "Measurement.xml"));
                            if (measurement != null && measurement.IsValidMeasurement == true)
                            {
                                // Found a new valid measurement directory
                                nrOfMeasurements++;
                                // Marking the folder lets later scans count it without parsing it
                                // again.
                                MeasurementDirectory.MarkMeasurementDirectory(subDirInfo.FullName);
                            }
                            else if (!MeasurementDirectory.IsInvalidMeasurementDirectory(subDirInfo.FullName))
                            {
                                // This looks like a normnal directory
                                directories.Add(subDirInfo);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Not a problem in this context, ignore this exception and do nothing else
            }
            catch (IOException ex)
            {
                Logger.Error(ex.Message);
                Logger.Info(ex.StackTrace ?? string.Empty);
                if (ex.InnerException != null)
                {
                    Logger.Error(ex.InnerException.Message);
                    Logger.Info(ex.InnerException.StackTrace ?? string.Empty);
                }
            }

            // Timing is logged only for a scan of a drive root.
            if (dirInfo.Root.FullName == dirInfo.FullName)
            {
#pragma warning disable S4058 // FormatProvider could be invoked
                Logger.Verbose("GetDirectories '{0}' - finished scanning {1} measurements using {2} mS", dirInfo.FullName, nrOfMeasurements, stopwatch.ElapsedMilliseconds);
#pragma warning restore S4058 // FormatProvider could be invoked
            }
        }

        return directories;
    }

    /// <summary>
    /// Select a specific <see cref="DirectoryInfo"/>
    /// </summary>
    /// <param name="rootDir">The root directory</param>
    /// <param name="children">The <see cref="DirectoryInfo"/> objects to expand</param>
    private static void SelectDirectoryInfo(MyDirectoryInfo? rootDir, List<DirectoryInfo> children)
    {
        if (rootDir != null)
        {
            foreach (DirectoryInfo subDirInfo in children)
            {
                // Each level is expanded before its children are searched, so that lazily loaded
                // children exist.
                rootDir.IsExpanded = true;

                IEnumerable<MyDirectoryInfo> mySubDirs = rootDir.Directories.Where(mySubDirInfo => string.Compare(mySubDirInfo.FullName, subDirInfo.FullName, StringComparison.OrdinalIgnoreCase) == 0);

                if (!mySubDirs.Any())
                {
                    // If a level cannot be found, the deepest node reached is selected instead of
                    // the exact path.
                    break;
                }

                rootDir = mySubDirs.First();
            }

            rootDir.IsSelected = true;
        }
    }

    /// <summary>
    /// Load all the children of a specific root
    /// </summary>
    private void LoadChildren()
    {
        // The flag is set first so that the IsExpanded setter does not start another load during
        // this one.
        this.areChildrenLoaded = true;
        this.children = new List<MyDirectoryInfo>();

        // Measurement folders are counted into nrOfMeasurements and left out of the child list.
        Collection<DirectoryInfo> directories = GetDirectories(this.dirInfo!, out this.nrOfMeasurements, true);

        foreach (DirectoryInfo childDirInfo in directories)
        {
            // Children receive this node's depth, which their constructor increases by one.
            this.children.Add(new MyDirectoryInfo(childDirInfo, this, string.Empty, this.showMeasurements, this.showLicenseFiles, this.recursionDepth));
        }

        this.OnPropertyChanged("Directories");
        this.OnPropertyChanged("MeasurementCount");
    }

    /// <summary>
    /// Trigger the PropertyChanged event notification
    /// </summary>
    /// <param name="propertyName">The name of the property as a string</param>
    private void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MyDirectoryInfo"/> class.
    /// </summary>
    /// <param name="dirInfo">The directory info.</param>
    /// <param name="parent">The parent.</param>
    /// <param name="rootName">The visible name for a the top of the directory span (e.g. "My Computer")</param>
    /// <param name="showMeasurements">If true, then measurements is counted an the child nodes is expanded</param>
    /// <param name="showLicenseFiles">If true, only license files are shown</param>
    private MyDirectoryInfo(DirectoryInfo dirInfo, MyDirectoryInfo? parent, string rootName, bool showMeasurements, bool showLicenseFiles, int recursionDepth = 0)
    {
        this.dirInfo = dirInfo;
        this.parent = parent;
        this.rootName = rootName;
        this.showMeasurements = showMeasurements;
        this.showLicenseFiles = showLicenseFiles;
        this.recursionDepth = recursionDepth + 1;

        if (this.dirInfo.Exists)
        {
            try
            {
                // Need to call GetDirectories to make sure no exception will occur at a later stage
                _ = this.dirInfo.GetDirectories().Length;

                #pragma warning disable CA1416 // This call site is reachable on all platforms. 'Directory.Exists(String)' is unsupported on Android and tvOS

                // This must be done before the LoadChildren is called
                this.areChildrenLoaded = Directory.Exists(this.dirInfo.FullName) && this.showMeasurements && this.recursionDepth <= 1;
                #pragma warning restore CA1416 // This call site is reachable on all platforms. 'Directory.Exists(String)' is unsupported on Android and tvOS

                // Lazy load, unless you are the root object (for now)
                if (this.areChildrenLoaded)
                {
                    this.LoadChildren();

                    if (this.recursionDepth == 1)
                    {
                        // The root's flag is reset after loading, so its first expansion loads the
                        // children a second time.
                        this.areChildrenLoaded = false;
                    }
                }
                else
                {
                    // A single dummy child gives the tree an expander before the real children are
                    // loaded.
                    this.children = new List<MyDirectoryInfo> { new(this) };
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The current user does not have the right to read these directories, do nothing
            }
            catch (IOException ex)
            {
                Logger.Error(ex.Message);
                Logger.Info(ex.StackTrace ?? string.Empty);
                if (ex.InnerException != null)
                {
                    Logger.Error(ex.InnerException.Message);
                    Logger.Info(ex.InnerException.StackTrace ?? string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MyDirectoryInfo"/> class.
    /// </summary>
    /// <param name="parent">The parent.</param>
    private MyDirectoryInfo(MyDirectoryInfo parent)
    {
        this.parent = parent;
        // The placeholder has no directory, so Exists is false and FullName and Name are empty.
        this.dirInfo = null;
    }

    #endregion
}
