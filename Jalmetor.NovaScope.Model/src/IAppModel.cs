/*
 * Contract for an application model that reports its EApplication type, loads and saves itself
 * through XML, and can be connected to a live measurement.
 */
using Jalmetor.NovaScope.General.Enums;
using System;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.Model
{
  public interface IAppModel : IDisposable
  {
    EApplication AppType { get; }
    XElement ApplicationDataNode { get; set; }

    void ConnectLiveMeasurement(Measurement measurement);
    void Init();
    void Start();
    void Stop();
    void Load(XElement node);
    void Save(XElement node);
    void Update();
  }
}
