/*
 * Groups one X list, created here as a LargeListSortAbsoluteTime32 on the given path, with any
 * number of Y lists, and fans connecting, clearing, directory changes and disposal out to all of
 * them. LargeListBase.ConnectToDataStorage calls back into ConnectDataStorages, so connecting one
 * such list initializes every list in the group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model.LargeList
{
    public class LargeListContainer : IDisposable
    {
        /// <summary>
        /// Y lists in insertion order; AddY does not check for duplicates.
        /// </summary>
        private readonly List<ILargeListRandom> yData;
        private bool disposed;

        public LargeListContainer(string xDataStoragePath)
        {
            // The X path doubles as the container Id.
            this.Id = xDataStoragePath;
            this.XData = new LargeListSortAbsoluteTime32(this, xDataStoragePath);
            this.yData = new List<ILargeListRandom>();
        }

        public string Id { get; }

        public required TimeConverter TimeConverter { get; set; }

        public ILargeListSorted XData { get; }

        public ReadOnlyCollection<ILargeListRandom> YData
        {
            // A new read-only wrapper over the live list on each call, so later AddY or RemoveY
            // calls show through it.
            get => new ReadOnlyCollection<ILargeListRandom>(this.yData);
        }

        #region IDisposable Support

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        ~LargeListContainer() =>
            // Do not change this code. Put cleanup code in Dispose(bool disposing).
            this.Dispose(false);

        public void AddY(ILargeListRandom largeListY)
        {
            this.yData.Add(largeListY);
        }

        public void RemoveY(ILargeListRandom largeListY)
        {
            // Removes only the first matching entry and does not dispose it.
            this.yData.Remove(largeListY);
        }

        public void ConnectDataStorages()
        {
            // X is initialized first, then each Y in order.
            this.XData.InitializeDataStorage();
            foreach (var y in this.YData)
                y.InitializeDataStorage();
        }

        public void Clear()
        {
            this.XData.Clear();
            foreach (var y in this.YData)
                y.Clear();
        }

        /// <summary>
        /// Only lists with no open storage are re-pointed, keeping their file names; connected
        /// lists keep their current path.
        /// </summary>
        public void ChangeDataStorageDirectory(string newDataStorageDirectory)
        {
            if (!this.XData.DataStorageConnected)
                this.XData.DataStoragePath =
                    Path.Combine(newDataStorageDirectory, Path.GetFileName(this.XData.DataStoragePath));
            foreach (var y in from y in this.YData where !y.DataStorageConnected select y)
                y.DataStoragePath = Path.Combine(newDataStorageDirectory, Path.GetFileName(y.DataStoragePath));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Y lists are disposed before X.
                    foreach (var y in this.YData)
                    {
                        y.Dispose();
                    }

                    this.XData.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
