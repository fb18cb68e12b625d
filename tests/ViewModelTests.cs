/*
 * Covers the state file behind crash recovery and the HIS start. StateInformation writes an open
 * live session to XML, and a new instance reads it back. When a later write leaves the file
 * damaged, Read still returns the state of the write before. ViewHis is given HL7 switched on with
 * a free local port, but without the licence it neither accepts connections nor returns a
 * schedule.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.His;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.ViewModel;
using Jalmetor.NovaScope.ViewModel.StateMachine;
using Jalmetor.NovaScope.ViewModel.Views;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// Jalmetor.NovaScope.ViewModel on the paths that stay clear of WPF types and of SettingsManager (whose settings hold
/// WPF values): the state file behind crash recovery and the HIS start.
/// </summary>
[Collection(nameof(FactorySettings))]
public class ViewModelTests
{
    private static readonly Collection<EApplication> NoApps = [];

    private static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "viewmodel-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Asks the system for a free loopback port and releases it, so that ViewHis can be told to
    /// listen there.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void AnOpenLiveSessionInTheStateFileReadsBackForRecoveryAndADamagedFileFallsBackToTheLastOne()
    {
        var path = Path.Combine(NewFolder(), "SystemState.xml");
        // The time is set a minute in the past; the read-back must match it within one second, so
        // the file carries this value and not the time of writing.
        var stored = DateTime.Now.AddMinutes(-1);
        var live = new StateInformation(path)
        {
            DateTime = stored,
            CurrentApplicationId = EApplication.GAT,
            CurrentState = EApplicationState.Live,
            HasMeasurement = true,
            IsOpen = true,
            IsRunning = true,
            MeasurementLocation = "/data/Measurements",
            MeasurementIdentifier = "Pat_3",
            IsMeasurementRestarted = true,
        };
        live.Write();

        var next = new StateInformation(path);
        Assert.True(next.Read());
        Assert.Equal((EApplication.GAT, EApplicationState.Live, true, true, true, "/data/Measurements", "Pat_3", true),
            (next.CurrentApplicationId, next.CurrentState, next.HasMeasurement, next.IsOpen, next.IsRunning, next.MeasurementLocation, next.MeasurementIdentifier, next.IsMeasurementRestarted));
        Assert.Equal(stored, next.DateTime, TimeSpan.FromSeconds(1));

        // A crash while the next state is written leaves a damaged file: the one before it counts.
        live.CurrentState = EApplicationState.Review;
        live.Write();
        // The damaged text overwrites the file after the second Write. Read still succeeds with
        // CurrentState Live, which is the content of the first Write.
        File.WriteAllText(path, "<StateInformation><CurrentState>Id");
        var afterCrash = new StateInformation(path);
        Assert.True(afterCrash.Read());
        Assert.Equal(EApplicationState.Live, afterCrash.CurrentState);
    }

    [Fact]
    public void WithoutTheHisLicenceNoOrdersAreTakenEvenWithHl7SwitchedOn()
    {
        // Gives the shared FactorySettings a fresh data folder before ViewHis starts.
        FactorySettings.Instance.DataDirectory = NewFolder();
        int port = FreePort();
        var settings = new Hl7ConnectionSettings("HL7Settings", ESettingsType.Machine, false, NoApps) { IsHl7Enabled = true, LocalPortNumber = port };

        var viewHis = new ViewHis(new SettingReference<Hl7ConnectionSettings>(settings));
        viewHis.Init();
        // Gives Init time to open a listener if it were going to, so that the refused connection
        // below means none was opened.
        Thread.Sleep(300);

        Assert.False(viewHis.HasHisLicense);
        Assert.False(viewHis.IsAnyHisSystemTurnedOn);
        using var his = new TcpClient();
        // Nothing listens on the port, so the connection is refused and throws SocketException.
        Assert.Throws<SocketException>(() => his.Connect(IPAddress.Loopback, port));
        // Without the licence, the schedule is empty.
        Assert.Empty(viewHis.GetSchedule());
    }
}
