using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Settings.FileVersionConverters;

/// <summary>
/// This contains functions for file version conversions.
/// </summary>
public class FileVersionConverter
{
    /// <summary>
    /// Converts system files and all the profiles inside.
    /// </summary>
    ///
    /// <param name="systemPath"> path . </param>
    /// <param name="profilePath"> profile path . </param>
    public static void ConvertSystemFilesAndProfiles(
        string systemPath,
        string profilePath
    )
    {
        // The public entry always converts without backups, so the system and machine files are
        // included.
        ConvertSystemFilesAndProfiles(
            systemPath,
            profilePath,
            false);
    }

    /// <summary>
    /// Converts all measurements inside a directory and its subdirectories.
    /// </summary>
    ///
    /// <param name="path"> Directory path . </param>
    public static void ConvertAllMeasurements(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return;
        }

        DirectoryInfo dir = new(path);
        // Once a folder holds a measurement file, its subfolders are not searched further.
        if (
            dir.Exists &&
            !ConvertMeasurement(dir)
        )
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                ConvertAllMeasurements(subDir.FullName);
            }
        }
    }

    /// <summary>
    /// Convert system files and all the profiles inside.
    /// </summary>
    ///
    /// <param name="systemPath"> path. </param>
    /// <param name="profilePath"> profile path. </param>
    /// <param name="createBackup">
    ///  True to create backup version of the settings files.
    /// </param>
    private static void ConvertSystemFilesAndProfiles(string systemPath, string profilePath, bool createBackup)
    {
        // System files are converted first because they yield the nodes that the profiles then
        // take in.
        Dictionary<string, XElement> nodesToMove = ConvertSettingsFiles(systemPath, createBackup);
        ConvertProfiles(profilePath, nodesToMove, createBackup);

        // Log any nodes not being moved from system files to profile.
        if (nodesToMove.Count > 0)
        {
            string obsoletes = string.Empty;
            foreach (
                KeyValuePair<string, XElement> nodeToMove in
                nodesToMove)
            {
                // Each key is written with ", " in front, and the first two characters are cut off
                // at the end.
                obsoletes = obsoletes + ", " + nodeToMove.Key;
            }

            Logger.Info($"FileVersionConverter: nodes lost = [" + obsoletes.Remove(0, 2) + "]");
        }
    }

    /// <summary>
    /// Convert all the system settings files.
    /// </summary>
    ///
    /// <param name="path"> path. </param>
    /// <param name="createBackup">
    /// True to create backup versions of settings files.
    /// </param>
    ///
    /// <returns> Nodes need to be moved to profile settings file</returns>
    private static Dictionary<string, XElement> ConvertSettingsFiles(string path, bool createBackup)
    {
        // Empty dictionary to return on error.
        Dictionary<string, XElement> nodesToMove = [];

        if (String.IsNullOrEmpty(path))
        {
            return nodesToMove;
        }

        // Before updating the settings files, build a list all need updates
        // so that the obsolete nodes can all be moved.
        List<SettingsFileConverter> files =
        [
            new InstrumentSettingsFileConverter(path)
        ];

        // The system and machine settings files are only converted
        // when no backup is created.
        if (createBackup == false)
        {
            files.Add(new SystemSettingsFileConverter(path));
            files.Add(new MachineSettingsFileConverter(path));
        }

        // Load all the files
        foreach (SettingsFileConverter file in files)
        {
            file.LoadFiles(createBackup);

            // Add obsolete nodes to dictionary to be migrated to profile.
            foreach (
                KeyValuePair<string, XElement> item in
                file.GetObsoleteNodes() ?? [])
            {
                // Dictionary.Add throws when two files give back the same key.
                nodesToMove.Add(item.Key, item.Value);
            }
        }

        // Update the files, nodesToMove is passed by reference so
        // will be updated by the conversion function call for machine settings.
        foreach (SettingsFileConverter file in files)
        {
            // Every file has been loaded before any conversion, so all obsolete nodes are
            // collected before any file writes into nodesToMove.
            file.ConvertToLatestVersion(nodesToMove);
            file.SaveCurrentVersion();
        }

        return nodesToMove;
    }

    /// <summary>
    /// Convert all the profile settings file inside a directory.
    /// </summary>
    ///
    /// <param name="path"> Directory path. </param>
    /// <param name="nodesToMove"> Nodes to moved to profile settings files. </param>
    /// <param name="createBackup">
    ///  True to create old version of files with backup file name.
    /// </param>
    private static void ConvertProfiles(
        string path,
        Dictionary<string, XElement> nodesToMove,
        bool createBackup
    )
    {
        if (String.IsNullOrEmpty(path))
        {
            return;
        }

        DirectoryInfo dir = new(path);
        if (dir.Exists)
        {
            // Load and convert profile files
            foreach (
                FileInfo file in
                dir.GetFiles("ProfileSettings.xml"))
            {
                // The converter is built from the folder path, not the file, so it runs once for
                // each ProfileSettings.xml found there.
                ProfileSettingsFileConverter fileConverter = new(path);
                bool profile = true;
                fileConverter.LoadFiles(createBackup, profile);
                fileConverter.ConvertToLatestVersion(nodesToMove);
                fileConverter.SaveCurrentVersion();
            }

            // Drill down to the next level of a folder
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                // The same dictionary goes to every profile, so one set of moved nodes is offered
                // to all profiles in the tree.
                ConvertProfiles(subDir.FullName, nodesToMove, createBackup);
            }
        }
    }

    /// <summary>
    /// Convert a measurement folder.
    /// </summary>
    ///
    /// <param name="dirInfo"> Directory path. </param>
    ///
    /// <returns>
    /// True: an old formatted measurement folder.
    /// False: a new formatted measurement folder.
    /// </returns>
    private static bool ConvertMeasurement(DirectoryInfo dirInfo)
    {
        // A folder that holds Measurement.xml has its own settings and profile converted within
        // it.
        bool ret = dirInfo.GetFiles("Measurement.xml").Length != 0;
        if (ret)
        {
            // Just allow profile and settings files to be updated
            ConvertSystemFilesAndProfiles(dirInfo.FullName, dirInfo.FullName, true);
        }

        return ret;
    }
}
