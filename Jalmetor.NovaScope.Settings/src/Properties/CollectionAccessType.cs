using System;

namespace Jalmetor.NovaScope.Settings.Properties
{
    /// <summary>
    /// Specifies the collection access type.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// No direct access to collection items.
        /// </summary>
        None = 0,

        /// <summary>
        /// The collection items are read.
        /// </summary>
        Read = 1,

        /// <summary>
        /// The collection items are changed.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// The collection items are added or removed.
        /// </summary>
        UpdatedContent = 4 | ModifyExistingContent
    }
}
