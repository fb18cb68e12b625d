using System.Collections.Generic;

namespace Jalmetor.NovaScope.General
{
    /// <summary>
    /// Collection view for generic view of observable collection.
    /// </summary>
    public interface ICollectionView<out T> : IEnumerable<T>, System.ComponentModel.ICollectionView
    {
        /// <summary>
        /// Returns raw source collection in a generic way.
        /// </summary>
        IEnumerable<T> SourceCollectionGeneric { get; }
    }
}
