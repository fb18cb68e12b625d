using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using FTD2xxNet;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;

/// <summary>
/// Controls a FTDI device.
/// </summary>
public sealed class FtdiIoController : IDisposable
{
    private const CBusPins PinIsp = CBusPins.CBUS1; // microcontroller ISP selection pin
    private const CBusPins PinReset = CBusPins.CBUS2; // microcontroller reset pin
    private const int WaitReset = 50; // wait after reset for isp input to settle (milliseconds)
    private const int HoldReset = 400; // hold new state after reset (milliseconds)
    private const int HoldIsp = 400; // hold ISP select after send isp
    private const string DefaultBusDescription = "CBUS/uC"; // uC bus name as specified in eeprom

    /// <summary>
    /// CBus interface.
    /// </summary>
    private readonly CBusIO? busIo;

    /// <summary>
    /// Initializes a new instance of the <see cref="FtdiIoController"/> class.
    /// </summary>
    /// <param name="busDescription">CBus interface device description.</param>
    private FtdiIoController(string busDescription)
    {
        try
        {
            busIo = new CBusIO();
            busIo.OpenByDescription(busDescription);
            // CBUS0 to CBUS3 are configured as outputs, so PinIsp and PinReset can be driven.
            busIo.ConfigurePins(CBusPins.None, CBusPins.CBUS0 | CBusPins.CBUS1 | CBusPins.CBUS2 | CBusPins.CBUS3, CBusPins.None);
        }
        catch (FTDIException)
        {
            // The partly opened CBusIO is not closed before rethrowing.
            busIo = null;

            throw;
        }
    }

    /// <summary>
    /// Gets a list of FTDI device info.
    /// </summary>
    public static List<FtdiDeviceInfo> FtdiDeviceList
    {
        get
        {
            var cbusIo = new CBusIO();
            var deviceList = cbusIo.GetDeviceList();
            var descriptorList = new List<FtdiDeviceInfo>();

            foreach (var node in deviceList)
            {
                descriptorList.Add(new FtdiDeviceInfo(node));
            }

            return descriptorList;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        busIo?.Close();
    }

    /// <summary>
    /// Create instance with description.
    /// </summary>
    /// <param name="busDescription">CBus interface device description.</param>
    /// <returns>Instance of FtdiIoController.</returns>
    public static FtdiIoController CreateByDescription(string busDescription)
    {
        // Null or empty falls back to the default bus name.
        if (string.IsNullOrEmpty(busDescription))
        {
            busDescription = DefaultBusDescription;
        }

        return new FtdiIoController(busDescription);
    }

    /// <summary>
    /// Reset the microcontroller.
    /// </summary>
    /// <param name="enterIsp">Reset into isp mode.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Reset(bool enterIsp)
    {
        if (busIo is null)
        {
            Logger.Error(nameof(FtdiIoController) + "." + nameof(Reset) + ": " + nameof(busIo) + " was null");
            return;
        }

        if (enterIsp)
        {
            // The ISP pin is raised before reset and held past the release of reset, so the
            // microcontroller samples ISP while it comes out of reset.
            busIo.SetPins(PinIsp);
            Thread.Sleep(WaitReset);

            busIo.SetPins(PinIsp | PinReset);
            Thread.Sleep(HoldReset);

            busIo.SetPins(PinIsp);
            Thread.Sleep(HoldIsp);
        }
        else
        {
            busIo.SetPins(PinReset);
            Thread.Sleep(HoldReset);
        }

        // All pins are released at the end of every reset.
        busIo.SetPins(CBusPins.None);
    }
}
