using Jalmetor.NovaScope.HardwareInterface;
using System.Collections.Generic;

namespace Jalmetor.NovaScope.Model.LargeList
{
  public interface ILargeListHwObject : ILargeList
  {
    /// <summary>
    /// Unlike the double list, the view here is a plain collection of hardware objects.
    /// </summary>
    ICollection<IHwObject> GetViewData { get; }

    /// <summary>
    /// looks for the viewIndex given the XValue and returns the value at the viewIndex
    /// xValue should be between MinXValue and MaxXValue.
    /// </summary>
    IHwObject GetViewValueAt(double xValue);
  }
}
