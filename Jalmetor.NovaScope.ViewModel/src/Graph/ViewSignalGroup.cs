/*
 * Keeps one shared ViewSignalGroup per group name. GetGroup creates each group on first request
 * and stores it in a static dictionary guarded by a lock with a timeout. Each group takes its Id
 * from the Group elements in the factory settings and exposes a name and an expanded state with
 * change notification. CollapseAll resets the expanded state of every stored group.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public class ViewSignalGroup : INotifyPropertyChanged
    {
        private static readonly object AllGroupsLock = new object();

        /// Signals with an unknown or unspecified group belong to this group.
        public static readonly ViewSignalGroup Unknown = new ViewSignalGroup("Unknown");

        /// All known ViewSignalGroup instances.
        private static readonly Dictionary<string, ViewSignalGroup> AllGroups = new Dictionary<string, ViewSignalGroup>();
        private bool isExpanded;

        private string name;

        private ViewSignalGroup(string name)
        {
            this.PropertyChanged = delegate { };

            // Takes the first Group element whose Name attribute matches; with no settings or no
            // matching element, Id becomes int.MaxValue, which is also the fallback passed to
            // ParseNumber.
            var element = FactorySettings.Instance.SignalGroups?
                .Descendants("Group")
                .FirstOrDefault(element => element.Attribute("Name").ParseString("Unknown").Equals(name));

            this.Id = element?.Attribute("Id").ParseNumber(int.MaxValue) ?? int.MaxValue;
            this.name = name;
        }

        /// <summary>Gets the ID.</summary>
        public int Id { get; }

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>Gets or sets the expanded state.</summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged(nameof(this.IsExpanded));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Retrieves a group by name.</summary>
        /// <param name="name">The name.</param>
        /// <returns>The ViewSignalGroup.</returns>
        public static ViewSignalGroup GetGroup(string name)
        {
            // Lookup and creation happen under one lock, so two callers asking for the same new
            // name get the same instance; a null name makes the dictionary throw.
            if (Monitor.TryEnter(AllGroupsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    if (!AllGroups.ContainsKey(name))
                    {
                        AllGroups.Add(name, new ViewSignalGroup(name));
                    }

                    return AllGroups[name];
                }
                finally
                {
                    Monitor.Exit(AllGroupsLock);
                }
            }
            else
            {
                Logger.Error("ViewSignalGroup: GetGroup() failed to obtain lock!");

                // When the lock is not obtained within FactorySettings.LockTimeout, the error is
                // logged and the Unknown group is returned instead of a group for the requested
                // name.
                return Unknown;
            }
        }

        /// <summary>Collapses all groups.</summary>
        public static void CollapseAll()
        {
            if (Monitor.TryEnter(AllGroupsLock, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var group in AllGroups.Values)
                    {
                        // Each setter raises PropertyChanged while the lock is held, so handlers
                        // run inside it.
                        group.IsExpanded = false;
                    }
                }
                finally
                {
                    Monitor.Exit(AllGroupsLock);
                }
            }
            else
            {
                Logger.Error("ViewSignalGroup: CollapseAll() failed to obtain lock!");
            }
        }
    }
}
