/*
 * Base for settings whose value is a sorted set of unique items, exposed through ISet<T>. Every
 * mutating member first asks CheckEditable and does nothing, or returns false, when it refuses.
 * Queries, enumeration and copying work in any state. MakeReadOnly first clears the editable flag
 * and then lets the subclass freeze the items through MakeSetReadOnly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public abstract class SettingsSet<T> : SettingsBase, ISet<T>
    {
        /// <summary>
        /// A SortedSet drops duplicates and enumerates in the order given by T's default comparer.
        /// </summary>
        protected SortedSet<T> Settings { get; }
        
        protected abstract void MakeSetReadOnly();

        /// <summary>
        /// Set-valued settings are never application-specific and list no supported applications.
        /// </summary>
        protected SettingsSet(string name, ESettingsType settingType) : base(name, settingType, false, new Collection<General.Enums.EApplication>())
        {
            Settings = new SortedSet<T>();
        }

        /// <summary>
        /// Items are added straight to the set without asking CheckEditable. Duplicates in the
        /// array collapse to one entry.
        /// </summary>
        protected SettingsSet(string name, ESettingsType settingType, params T[] array) : this(name, settingType)
        {
            foreach (var item in array)
            {
                Settings.Add(item);
            }
        }

        #region ISet<T> implementation

        public int Count => Settings.Count;

        public bool IsReadOnly => !IsEditable;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Add(T item)
        {
            // Short-circuits: CheckEditable is asked first. The method returns false when the
            // setting is not editable or the item is already present.
            return CheckEditable() && Settings.Add(item);

        }

        public void ExceptWith(IEnumerable<T> other)
        {
            if (CheckEditable()) Settings.ExceptWith(other);
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            if (CheckEditable()) Settings.IntersectWith(other);
        }

        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return Settings.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return Settings.IsProperSupersetOf(other);

        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return Settings.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return Settings.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            return Settings.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            return Settings.SetEquals(other);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            if (CheckEditable()) Settings.SymmetricExceptWith(other);
        }

        public void UnionWith(IEnumerable<T> other)
        {
            if (CheckEditable()) Settings.UnionWith(other);
        }


        void ICollection<T>.Add(T item)
        {
            // The explicit ICollection<T>.Add discards the result, so a refused or duplicate add
            // passes silently.
            Add(item);
        }

        public void Clear()
        {
            if (CheckEditable()) Settings.Clear();
        }

        public bool Contains(T item)
        {
            return Settings.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Settings.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            // Returns false when the setting is not editable or the item is not in the set.
            return CheckEditable() && Settings.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Settings.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// The order matters: editing is switched off before the subclass freezes its items.
        /// </summary>
        public override void MakeReadOnly()
        {
            SetIsEditableFalse();
            MakeSetReadOnly();
        }
    }
}
