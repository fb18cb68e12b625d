using Jalmetor.NovaScope.Hardware;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Model.LargeList;

/// <summary>
///     Stores large amounts of data, only a subset of samples is stored in memory.
/// </summary>
public sealed class LargeListRandHwStatusData : LargeListRandHwObject
{
    public LargeListRandHwStatusData(LargeListContainer parentContainer, string storagePath) : base(parentContainer, storagePath)
    {
    }

    protected override IHwObject? ConvertDiskValueToStoredValue(byte[] inputData, int startIndex)
    {
        // Each record is read with the size fixed by the first added object, so all records in one
        // list must share that size.
        return HwStatusDataFactory.Create(inputData, startIndex, InternalDataSize);
    }

    protected override object? ConvertStoredValueToSourceValue(IHwObject value)
    {
        return value;
    }
}
