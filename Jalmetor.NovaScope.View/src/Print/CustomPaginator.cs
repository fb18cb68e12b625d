using System;
using System.Windows.Documents;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Base of the report paginators; each one holds pages, graphs or a PDF document that it
    /// releases in Dispose.
    /// </summary>
    public abstract class CustomPaginator : DocumentPaginator, IDisposable
    {
        public abstract void Dispose();
    }
}
