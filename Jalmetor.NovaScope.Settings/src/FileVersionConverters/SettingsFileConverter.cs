/*
 * Loads one settings XML file from a given folder, plus the template of the same name beside the
 * running assembly, and gives subclasses path-based helpers to bring the loaded file up to the
 * template's version. LoadFiles must run first: it fills the current and latest documents, reads
 * their root Version attributes and can back up the file once. The helpers find elements by dotted
 * paths from the root, edit only the in-memory current document and log failures, returning false;
 * SaveCurrentVersion writes the result back. RemoveAndCopyNode and InsertNodeToMove pass detached
 * elements between steps through a dictionary keyed by the last path segment.
 */
#pragma warning disable CA2211

namespace Jalmetor.NovaScope.Settings.FileVersionConverters
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;

    using Jalmetor.NovaScope.Logging;

    public class SettingsFileConverter
    {
        /// <summary>
        /// The field is static, so the template folder is resolved once from the executing
        /// assembly's location and then shared by every converter instance.
        /// </summary>
        private static string latestFilesPath = null;

        private readonly string path;

        private XDocument currentFile;

        /// <summary>
        /// Subclasses set FileName before calling LoadFiles, because both the template and the
        /// current file are found by this name.
        /// </summary>
        protected XDocument LatestFile = null;

        protected string FileName = string.Empty;

        protected SettingsFileConverter(string path)
        {
            this.path = path;

            this.OriginalVersion = null;
            this.CurrentVersion = new Version();
            this.LatestVersion = new Version();
        }

        private Version OriginalVersion
        {
            get;
            set;
        }

        protected Version CurrentVersion
        {
            get;
            private set;
        }

        private Version LatestVersion
        {
            get;
            set;
        }

        /// <summary>
        /// The template is loaded only while LatestFile is null, and the current file only while
        /// currentFile is null, so repeat calls reuse what is already loaded; ReplaceString relies
        /// on this by clearing only currentFile before calling again.
        /// </summary>
        public void LoadFiles(bool createBackup, bool profiles = false)
        {
            if (this.LatestFile == null)
            {
                if (string.IsNullOrEmpty(latestFilesPath))
                {
                    latestFilesPath = Assembly.GetExecutingAssembly().Location;
                    latestFilesPath = Path.GetDirectoryName(latestFilesPath);
                }

                if (string.IsNullOrWhiteSpace(latestFilesPath))
                {
                    Logger.Error("SettingsFileConverter.LoadFiles: latestFilesPath was null");
                    throw new NullReferenceException("SettingsFileConverter.LoadFiles: latestFilesPath was null");
                }

                this.LatestFile = XDocument.Load(Path.Combine(latestFilesPath, this.FileName));
                this.LatestVersion = this.GetVersion(this.LatestFile);
            }

            if (this.currentFile == null)
            {
                var filePath = Path.Combine(this.path, this.FileName);

                // When the file does not exist, the template document itself becomes the current
                // document, and CurrentVersion is not read from it.
                if (File.Exists(filePath))
                {
                    try
                    {
                        this.currentFile = XDocument.Load(filePath);

                        if (profiles)
                        {
                            this.CorrectValsalva(filePath);
                        }
                   
                        this.CurrentVersion = this.GetVersion(this.currentFile);
                    }
                    catch (XmlException e)
                    {
                        // An unreadable file is only logged: currentFile stays null,
                        // CurrentVersion keeps its earlier value, later helpers find no nodes and
                        // SaveCurrentVersion writes nothing.
                        Logger.Error("SettingsFileConverter: {0}", e.Message);
                    }

                    // OriginalVersion is set only on the first pass, so it keeps the version found
                    // before any conversion even after ReplaceString reloads the file.
                    if (this.OriginalVersion == null)
                    {
                        this.OriginalVersion = this.CurrentVersion;
                    }
                }
                else
                {
                    this.currentFile = this.LatestFile;
                    if (this.OriginalVersion == null)
                    {
                        this.OriginalVersion = new Version();
                    }
                }
            }

            // Version equality compares the parsed numbers, so a file at 1.4 with a 1.5 template
            // gets a backup while a file already at 1.5 does not.
            if (createBackup && this.CurrentVersion != this.LatestVersion)
            {
                this.CreateBackup();
            }
        }

        /// <summary>
        /// Finds the first ManeuverStepSettings element anywhere in the current document whose
        /// stepType and stepName match, and sets its wifiDisplayPage to "ExhaleFeedback". An absent
        /// attribute is not added, the change stays in memory until SaveCurrentVersion, and the
        /// path argument appears only in the log.
        /// </summary>
        public void CorrectValsalva(string path)
        {
            // Check for the ManeuverStepSettings node with the conditions
            XElement valsalvaStep = this.currentFile?.Descendants("ManeuverStepSettings")
    .FirstOrDefault(e => e.Attribute("stepType")?.Value == "PressureFeedback" &&
                         e.Attribute("stepName")?.Value == "StepValsalva");

            if (valsalvaStep != null)
            {
                // Get the wifiDisplayPage attribute
                var wifiDisplayPageAttribute = valsalvaStep.Attribute("wifiDisplayPage");
                if (wifiDisplayPageAttribute != null)
                {
                    // Only update if the current value is different
                    if (wifiDisplayPageAttribute.Value != "ExhaleFeedback")
                    {
                        wifiDisplayPageAttribute.Value = "ExhaleFeedback";
                        Logger.Info("SettingsFileConverter: Corrupted Valsalva step corrected. Location: " + path);
                    }
                }
            }
        }


        public void SaveCurrentVersion()
        {
            this.currentFile?.Save(Path.Combine(this.path, this.FileName));
        }

        /// <summary>
        /// The base returns null; overrides detach elements with RemoveAndCopyNode and return them
        /// so that ConvertToLatestVersion can place them again.
        /// </summary>
        public virtual Dictionary<string, XElement> GetObsoleteNodes()
        {
            return null;
        }

        public virtual void ConvertToLatestVersion(Dictionary<string, XElement> nodesToMove)
        {
        }

        /// <summary>
        /// Resolves a dotted path such as "GeneralSystemSettings.Debug" as
        /// Root.Element("GeneralSystemSettings").Element("Debug"). The root's own name is never
        /// part of the path, an empty path returns the root, and a missing step yields null instead
        /// of throwing.
        /// </summary>
        private XElement GetNode(XDocument document, string nodePath, bool throwException = true)
        {
            var node = document?.Root;
            if (document != null && !string.IsNullOrEmpty(nodePath) && node != null)
            {
                try
                {
                    var nodeNames = nodePath.Split('.');

                    node = nodeNames.Aggregate(
                        document.Root,
                        (current, nodeName) => current?.Element(nodeName));
                }
                catch (Exception e)
                {
                    if (throwException)
                    {
                        throw;
                    }

                    Logger.Error("SettingsFileConverter.GetNode: unable to get '{0}', error = {1}", nodePath, e.Message);
                    node = null;
                }
            }

            return node;
        }

        /// <summary>
        /// Walks the path taking the first element of each name, then picks the first element of
        /// the last name under that parent whose attribute matches. For "A.B" with Name=x, it
        /// returns the first B under the first A that has Name="x". A missing level makes First
        /// throw, and the exception is either rethrown or, when throwException is false, logged and
        /// turned into null.
        /// </summary>
        protected XElement GetNode(XDocument document, string nodePath, ByAttribute byAttribute, bool throwException = true)
        {
            var node = document?.Root;
            if (document != null && !string.IsNullOrEmpty(nodePath) && node != null)
            {
                try
                {
                    var nodeNames = nodePath.Split('.');
                    node = document.Root;

                    IEnumerable<XElement> nodes = Array.Empty<XElement>();
                    foreach (var nodeName in nodeNames)
                    {
                        nodes = node?.Elements(nodeName) ?? Array.Empty<XElement>();
                        node = nodes.First();
                    }

                    node = nodes.FirstOrDefault(n => n.Attribute(byAttribute.Name)?.Value == byAttribute.Value);
                }
                catch (Exception e)
                {
                    if (throwException)
                    {
                        throw;
                    }

                    Logger.Error("SettingsFileConverter.GetNodes: unable to get '{0} for {1}', error = {2}", nodePath, byAttribute, e.Message);
                    node = null;
                }
            }

            return node;
        }

        protected bool RemoveNode(string nodePath)
        {
            return this.RemoveAndCopyNode(nodePath, null);
        }

        /// <summary>
        /// Detaches the element from the current document and, when a dictionary is given, stores
        /// it under the last path segment, so "LiveViewSettings.Screen" is kept as "Screen". The
        /// Add call runs outside the try, so a key already in the dictionary throws
        /// ArgumentException to the caller.
        /// </summary>
        protected bool RemoveAndCopyNode(string nodePath, Dictionary<string, XElement> obsoleteNodes)
        {
            var success = false;
            XElement node = null;

            try
            {
                node = this.GetNode(this.currentFile, nodePath, false);
                if (node != null)
                {
                    node.Remove();
                    success = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("SettingsFileConverter.RemoveNode: unable to remove '{0}', error = {1}", nodePath, e.Message);
            }

            if (node != null && obsoleteNodes != null)
            {
                var nodeNames = nodePath.Split('.');
                obsoleteNodes.Add(nodeNames[nodeNames.Length - 1], node);
            }

            return success;
        }

        /// <summary>
        /// Takes the element stored under the last path segment and removes the entry so that
        /// element is placed at most once; if nothing was stored, UpdateNode falls back to the
        /// template's node.
        /// </summary>
        protected bool InsertNodeToMove(string nodePath, Dictionary<string, XElement> nodesToMove)
        {
            var nodeNames = nodePath.Split('.');
            var name = nodeNames[nodeNames.Length - 1];

            XElement nodeToMove = null;

            if (nodesToMove.ContainsKey(name))
            {
                nodeToMove = nodesToMove[name];
                nodesToMove.Remove(name);
            }

            return this.UpdateNode(nodePath, nodeToMove);
        }

        /// <summary>
        /// Handles four cases: an existing node is replaced by the new one, or removed when the
        /// template has none; a missing node is appended under the parent found from the leading
        /// path segments; with neither, nothing changes. It returns true in all four cases and
        /// false only after a logged exception.
        /// </summary>
        protected bool UpdateNode(string nodePath, XElement nodeNew = null)
        {
            var success = false;

            try
            {
                var nodeOld = this.GetNode(this.currentFile, nodePath, false);
                if (nodeNew == null)
                {
                    nodeNew = this.GetNode(this.LatestFile, nodePath, false);
                }

                if (nodeOld != null)
                {
                    if (nodeNew == null)
                    {
                        nodeOld.Remove();
                    }
                    else
                    {
                        nodeOld.ReplaceWith(nodeNew);
                    }
                }
                else if (nodeNew != null)
                {
                    XElement parentNode = this.currentFile?.Root;
                    var nodeNames = nodePath.Split('.');

                    for (var i = 0; i < nodeNames.Length - 1; ++i)
                    {
                        parentNode = parentNode?.Element(nodeNames[i]);
                    }

                    parentNode?.Add(nodeNew);
                }

                success = true;
            }
            catch (Exception e)
            {
                Logger.Error("SettingsFileConverter.UpdateNode: unable to update '{0}', error = {1}", nodePath, e.Message);
            }

            return success;
        }

        /// <summary>
        /// Handles the same cases as the path-only overload, but both nodes are found by attribute.
        /// When subNodeName names an element other than the last segment, both are narrowed to that
        /// child, so only the child is replaced or removed.
        /// </summary>
        protected bool UpdateNode(string nodePath, ByAttribute byAttribute, string subNodeName, XElement nodeNew = null)
        {
            var success = false;

            try
            {
                var parentName = nodePath.Split('.').Last();
                var nodeOld = this.GetNode(this.currentFile, nodePath, byAttribute, false);
                if (nodeOld != null && !string.IsNullOrEmpty(subNodeName) && subNodeName != parentName)
                {
                    nodeOld = nodeOld.Element(subNodeName);
                }

                if (nodeNew == null)
                {
                    nodeNew = this.GetNode(this.LatestFile, nodePath, byAttribute, false);
                    if (nodeNew != null && !string.IsNullOrEmpty(subNodeName) && subNodeName != parentName)
                    {
                        nodeNew = nodeNew.Element(subNodeName);
                    }
                }

                if (nodeOld != null)
                {
                    if (nodeNew == null)
                    {
                        nodeOld.Remove();
                    }
                    else
                    {
                        nodeOld.ReplaceWith(nodeNew);
                    }
                }
                else if (nodeNew != null)
                {
                    // When nothing matches in the current file, the whole template element matched
                    // by attribute is read again and added as a sibling of the first element at
                    // the path, without regard to subNodeName.
                    nodeNew = this.GetNode(this.LatestFile, nodePath, byAttribute, false);
                    nodeOld = this.GetNode(this.currentFile, nodePath, false);

                    nodeOld?.Parent?.Add(nodeNew);
                }

                success = true;
            }
            catch (Exception e)
            {
                Logger.Error("SettingsFileConverter.UpdateNode: unable to update '{0}' ({1}), error = {2}", nodePath, byAttribute, e.Message);
            }

            return success;
        }

        /// <summary>
        /// Acts only when an attribute match exists. The first call brings that element in line
        /// with the template or removes it, and the second puts nodeNew at the plain path. The
        /// result is true whenever the match was found, whatever the two calls return.
        /// </summary>
        protected bool ReplaceNode(string nodePath, ByAttribute byAttribute, XElement nodeNew)
        {
            var success = false;
            if (this.GetNode(this.currentFile, nodePath, byAttribute, false) != null)
            {
                this.UpdateNode(nodePath, byAttribute, string.Empty);
                this.UpdateNode(nodePath, nodeNew);
                success = true;
            }

            return success;
        }

        protected bool RemoveAttribute(string nodePath, string attribute)
        {
            return this.UpdateAttribute(nodePath, attribute, null);
        }

        /// <summary>
        /// A null value removes the attribute, and any other value sets it or adds it; a missing
        /// node changes nothing and still returns true.
        /// </summary>
        protected bool UpdateAttribute(string nodePath, string attribute, string value)
        {
            var success = false;

            try
            {
                var node = this.GetNode(this.currentFile, nodePath, false);
                var nodeAttribute = node?.Attribute(attribute);
                if (nodeAttribute != null)
                {
                    if (value != null)
                    {
                        nodeAttribute.Value = value;
                    }
                    else
                    {
                        nodeAttribute.Remove();
                    }
                }
                else if(value != null)
                {
                    node?.Add(new XAttribute(attribute, value));
                }

                success = true;
            }
            catch (Exception e)
            {
                Logger.Error(
                    "SettingsFileConverter.UpdateAttribute: unable to update '{0}.{1}' = {2}, error = {3}",
                    nodePath,
                    attribute,
                    value ?? string.Empty,
                    e.Message);
            }

            return success;
        }

        /// <summary>
        /// Reorders the node's child elements by the attribute's text, or by its base-16 value when
        /// hexValue is set, so "0x10" sorts after "0x9" only in hex mode. RemoveNodes drops every
        /// child, including comments and text, and only the elements are added back.
        /// </summary>
        protected bool SortNode(string nodePath, string attribute, bool hexValue = false)
        {
            var success = false;

            try
            {
                var node = this.GetNode(this.currentFile, nodePath, false);
                var sortedList = !hexValue
                                     ? node?.Elements().OrderBy(n => n.Attribute(attribute)?.Value).ToList()
                                     : node?.Elements().OrderBy(n => Convert.ToInt32((n.Attribute(attribute)?.Value), 16)).ToList();

                node?.RemoveNodes();
                if (sortedList != null)
                {
                    sortedList.ForEach(n => node?.Add(n));
                }

                success = true;
            }
            catch (Exception e)
            {
                Logger.Error(
                    "SettingsFileConverter.Sort: unable to sort '{0}' by {1}, error = {2}",
                    nodePath,
                    attribute,
                    e.Message);
            }

            return success;
        }

        /// <summary>
        /// Removing a child and adding it again moves it to the end of its parent. An empty path
        /// makes the parent the root, and a missing child adds nothing because Add ignores null.
        /// </summary>
        protected bool MoveNodeToEnd(string nodePath, string nodeToMove)
        {
            var success = false;

            try
            {
                var parentNode = this.GetNode(this.currentFile, nodePath, false);
                var node = parentNode?.Element(nodeToMove);

                node?.Remove();
                parentNode?.Add(node);
            
                success = true;
            }
            catch (Exception e)
            {
                Logger.Error(
                    "SettingsFileConverter.MoveNodeToEnd: unable to move '{0}' to en of {1}, error = {2}",
                    nodeToMove,
                    nodePath,
                    e.Message);
            }

            return success;
        }

        /// <summary>
        /// Saves first so conversions already made in memory reach the disk, then replaces the
        /// exact text in the raw file, including indentation and line endings, writes it back and
        /// reloads only the current document.
        /// </summary>
        protected void ReplaceString(string oldString, string newString)
        {
            this.SaveCurrentVersion();
            var text = File.ReadAllText(Path.Combine(this.path, this.FileName));
            text = text.Replace(oldString, newString);
            File.WriteAllText(Path.Combine(this.path, this.FileName), text);

            // Reload
            this.currentFile = null;
            this.LoadFiles(false, false);
        }

        #region Private Methods

        /// <summary>
        /// An empty path makes UpdateAttribute target the root, so the version becomes the root's
        /// Version attribute, for example "1.5". CurrentVersion is updated to match so later steps
        /// compare against the new value.
        /// </summary>
        private void SetCurrentVersion(int major, int minor)
        {
            this.UpdateAttribute(string.Empty, "Version", string.Format("{0}.{1}", major, minor));
            this.CurrentVersion = new Version(major, minor);
        }

        protected void SetCurrentVersion(Version newVersion)
        {
            this.SetCurrentVersion(newVersion.Major, newVersion.Minor);
        }

        /// <summary>
        /// The backup sits beside the file with "_original" before the extension, for example
        /// SystemSettings_original.xml, and is written only when none exists yet, so it keeps the
        /// first file seen.
        /// </summary>
        private void CreateBackup()
        {
            var currentPath = Path.Combine(this.path, this.FileName);
            var backupPath = currentPath.Replace(".xml", "_original.xml");

            if (!File.Exists(backupPath) && File.Exists(currentPath))
            {
                File.Copy(currentPath, backupPath);
            }
        }

        /// <summary>
        /// A missing or unparsable Version attribute gives 0.0, which is lower than the version of
        /// any converter step.
        /// </summary>
        private Version GetVersion(XDocument xDocument)
        {
            Version version = null;

            var attribute = xDocument?.Root?.Attribute("Version");
            if (attribute != null)
            {
                Version.TryParse(attribute.Value, out version);
            }

            return version ?? new Version();
        }

        #endregion

        #region Protected Class

        /// <summary>
        /// Holds an attribute name and value for lookups; ToString gives "name=value" for log
        /// messages.
        /// </summary>
        protected class ByAttribute
        {
            public ByAttribute(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; }

            public string Value { get; }

            public override string ToString()
            {
                return this.Name + "=" + this.Value;
            }
        }

        #endregion
    }
}
