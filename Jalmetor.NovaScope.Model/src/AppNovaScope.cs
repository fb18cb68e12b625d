/*
 * Implements the application model for the NovaScope application type. The constructor fixes
 * AppType to EApplication.NovaScope, and ApplicationDataNode is a plain settable property. Init,
 * Start, Stop, Load, Save, Update and ConnectLiveMeasurement all have empty bodies, so callers can
 * invoke them in any order without effect. Disposal only records that it has run.
 */
using System.Xml.Linq;

using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Model
{
    public class AppNovaScope : IAppModel, IDisposable
    {
        public const string AppName = "NovaScope";

        public AppNovaScope() => AppType = EApplication.NovaScope;

        #region IAppModel implementation

        public EApplication AppType { get; }
        public XElement? ApplicationDataNode { get; set; }
        public void ConnectLiveMeasurement(Measurement measurement) { }

        public void Init()
        { }

        public void Start()
        { }

        public void Stop()
        { }

        public void Load(XElement node)
        { }

        public void Save(XElement node)
        { }

        public void Update()
        { }

        #endregion

        #region IDisposable implementation

        public void Dispose() => Dispose(true);
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first return without doing anything.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #endregion
    }
}
