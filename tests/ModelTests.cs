/*
 * Tests the model code on the CRT curve fit over protocol steps, a CRT step loaded without a
 * changeover, the GAT results file written under a decimal-comma culture and read back, the cold
 * pressor result rows, time-axis storage in memory and in a file, and a refused licence install.
 * Where a constructor would read settings, the test makes the object with
 * RuntimeHelpers.GetUninitializedObject, which runs no constructor and leaves every field at its
 * default. Private members are reached through reflection. Temporary files and folders carry GUID
 * names and are deleted at the end of the tests that create them.
 */
using System.Reflection;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.CRT;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Model.License;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// Jalmetor.NovaScope.Model on the paths clear of WPF types: the CRT optimisation, the GAT results file and the licence install.
/// </summary>
public class ModelTests
{
    // One CRT protocol step: 8 beats at the reference delay, then 8 at the tested delay that are diff higher
    private static ProtocolStep CrtStep(double avDelay, double diff)
    {
        // Before samples use keys 0 to 7 at 100, after samples keys 10 to 17 at 100 + diff, so
        // every step's measured change is exactly diff.
        ResultData<ResultSample> before = new(), after = new();
        for (int beat = 0; beat < 8; beat++)
        {
            before.Add(beat, new ResultSample(beat, true, 100));
            after.Add(10 + beat, new ResultSample(10 + beat, true, 100 + diff));
        }

        // 120 is the reference delay and avDelay the tested one.
        return new ProtocolStep(null, 120, avDelay, true, 9.5, before, after, true);
    }

    [Fact]
    public void CrtCurveFitFindsTheOptimalAvDelayOfAParabola()
    {
        // The pressure gain peaks at 140 ms: diff = 5 - 0.002 (d - 140)^2, each delay measured twice, +/-0.5 mmHg apart
        ProtocolResults results = new();
        // Seven delays, each added twice as diff - 0.5 and diff + 0.5; at 80 ms diff = 5 - 0.002 *
        // 3600 = -2.2, giving -2.7 and -1.7, and at 140 ms 4.5 and 5.5.
        foreach (double delay in new[] { 80.0, 100, 120, 140, 160, 180, 200 })
        {
            double diff = 5 - 0.002 * (delay - 140) * (delay - 140);
            results.AddProtocolStep(CrtStep(delay, diff - 0.5));
            results.AddProtocolStep(CrtStep(delay, diff + 0.5));
        }

        // Each pair averages to the parabola's exact value, so the fit below is exact.
        results.CalculateStatistics();

        // The fourteen steps are grouped into one result per delay.
        Assert.Equal(7, results.IncludedStepResults.Count);
        Assert.True(results.CurveFit.HasValidCurve);
        Assert.Equal(140, results.OptimalAVDelay, 0.01);
        // The fitted curvature is the x² coefficient, -0.002.
        Assert.Equal(-0.002, results.Curvature, 1e-6);
        // All seven delays have the same ±0.5 spread, so the scatter must match the deviation of
        // any one of them.
        Assert.Equal(results.IncludedStepResults[0].StandardDeviation, results.Scatter, 1e-9);
        Assert.True(results.Scatter > 0);
        Assert.InRange(140, results.ConfidenceInterval95Min, results.ConfidenceInterval95Max);
        // The interval is symmetric around the optimum.
        Assert.Equal(140 - results.ConfidenceInterval95Min, results.ConfidenceInterval95Max - 140, 1e-6);

        // Fewer than three delays give no curve: the results stay NaN
        ProtocolResults tooFew = new();
        tooFew.AddProtocolStep(CrtStep(100, 1));
        tooFew.AddProtocolStep(CrtStep(140, 2));
        tooFew.CalculateStatistics();
        // Two delays cannot fix a parabola, which needs at least three.
        Assert.True(double.IsNaN(tooFew.OptimalAVDelay));
    }

    [Fact]
    public void ACrtStepWithoutAChangeoverTimestampLoadsWithANaNChangeover()
    {
        // A step with reference and actual delay but no changeover timestamp attribute.
        var node = XElement.Parse(
            "<CRT><AllSteps><StepResult referenceAvDelay_ms=\"120\" actualAvDelay_ms=\"140\"><Step /></StepResult></AllSteps></CRT>");
        AppCrtProtocol crt = new();

        crt.Load(node);

        ProtocolStep step = Assert.Single(crt.ProtocolResults.StepResultSteps);
        // A missing timestamp must load as NaN, not as 0, which would be a real time.
        Assert.True(double.IsNaN(step.ChangeoverTimestamp));
    }

    [Fact]
    public void GatResultsFileIsReadBackAsWritten()
    {
        // Begin and end are stored as absolute times in the units TimeConverter produces.
        long begin = (long)TimeConverter.DateTimeToAbsoluteTime(new DateTime(2026, 3, 4, 10, 20, 30, 250));
        ExecutedManeuver valsalva = new()
        {
            Name = EGATManeuver.Valsalva,
            BeginTime = begin,
            EndTime = begin + 1_200_000,
            ManeuverResults = new ValsalvaManeuverResults { ValsalvaRatio = 1.45, PressureRecoveryTime = new TimeSpan(0, 0, 0, 7, 500) },
        };
        valsalva.ExecutedManeuverSteps.Add(new ExecutedManeuverStep { Description = "Valsalva1: Start", StepType = EGATManeuverStepType.UserControlled, TimeInTicks = begin });
        // The step value is text, kept as written.
        valsalva.ExecutedManeuverSteps.Add(new ExecutedManeuverStep { Description = "Valsalva2: 'Baseline'", StepType = EGATManeuverStepType.PressureFeedbackRest, TimeInTicks = begin + 10_000, ValueUsedForStepDescription = "40" });
        valsalva.ManeuverResults.ManeuverStepResults.Add(new ValsalvaManeuverStepResults { Description = "Phase II", PulsePressure = 31.5 });
        valsalva.ManeuverResults.HRVResults.SDNN = 42.25;
        ExecutedManeuver stand = new() { Name = EGATManeuver.StandTest, BeginTime = begin, EndTime = begin + 1_200_000, ManeuverResults = new StandManeuverResults() };
        // A tuple result must survive as both numbers.
        stand.ManeuverResults.ManeuverStepResults.Add(new StandManeuverStepResults { Description = "Stand", NadirAndBaselineSbp = Tuple.Create(98.5, 120.25) });
        AllExecutedManeuvers written = new();
        written.ExecutedManeuvers.Add(valsalva);
        written.ExecutedManeuvers.Add(stand);

        // As the measurement does: GATResults.xml written from the settings node, read back through ParseSettingsNode;
        // written on a machine with a decimal comma
        string file = Path.Combine(Path.GetTempPath(), $"GATResults-{Guid.NewGuid()}.xml");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        XElement node;
        try
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // CreateSettingsNode is private; invoking it under de-DE makes any culture-dependent
            // number formatting show as commas the reader then fails on.
            node = (XElement)typeof(AllExecutedManeuvers).GetMethod("CreateSettingsNode", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(written, null)!;
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        // Saved and loaded through a file, as the measurement does; only the writing ran in de-DE.
        node.Save(file);
        AllExecutedManeuvers read = new();
        // ParseSettingsNode takes the element named after the class, not the document.
        read.ParseSettingsNode(XDocument.Load(file).Element(nameof(AllExecutedManeuvers))!);
        File.Delete(file);

        Assert.Equal(2, read.ExecutedManeuvers.Count);
        // The step result comes back as the same type, StandManeuverStepResults, with both values
        // of its tuple.
        var standStep = Assert.IsType<StandManeuverStepResults>(Assert.Single(read.ExecutedManeuvers[1].ManeuverResults.ManeuverStepResults));
        Assert.Equal(Tuple.Create(98.5, 120.25), standStep.NadirAndBaselineSbp);
        ExecutedManeuver back = read.ExecutedManeuvers[0];
        var results = Assert.IsType<ValsalvaManeuverResults>(back.ManeuverResults);
        Assert.Equal(EGATManeuver.Valsalva, back.Name);
        Assert.Equal(begin, back.BeginTime);
        Assert.Equal(begin + 1_200_000, back.EndTime);
        Assert.Equal(1.45, results.ValsalvaRatio);
        Assert.Equal(new TimeSpan(0, 0, 0, 7, 500), results.PressureRecoveryTime);
        Assert.Equal(31.5, Assert.IsType<ValsalvaManeuverStepResults>(Assert.Single(results.ManeuverStepResults)).PulsePressure);
        Assert.Equal(42.25, results.HRVResults.SDNN);
        // Steps are compared in order as tuples, so order, type, time and value must all survive.
        Assert.Equal(
            valsalva.ExecutedManeuverSteps.Select(s => (s.Description, s.StepType, s.TimeInTicks, s.ValueUsedForStepDescription)),
            back.ExecutedManeuverSteps.Select(s => (s.Description, s.StepType, s.TimeInTicks, s.ValueUsedForStepDescription)));
    }

    [Fact]
    public void ColdPressorRowsAreLabelledFromTheBaselineStep()
    {
        ExecutedManeuver coldPressor = new() { Name = EGATManeuver.ColdPressorTest };
        foreach (var (description, type) in new[]
                 {
                     ("CP1: Start", EGATManeuverStepType.UserControlled),
                     ("CP2: 'Baseline'", EGATManeuverStepType.TimeControlled),
                     ("CP3: 'Cold pressor'", EGATManeuverStepType.TimeControlled),
                     ("CP4: 'Post removal'", EGATManeuverStepType.TimeControlled),
                     ("CP5: Protocol done", EGATManeuverStepType.UserControlled),
                 })
        {
            // Ticks are 1,000,000, then 10,000 more per step, up to 1,040,000.
            coldPressor.ExecutedManeuverSteps.Add(new ExecutedManeuverStep { Description = description, StepType = type, TimeInTicks = 1_000_000 + 10_000 * coldPressor.ExecutedManeuverSteps.Count });
        }
        // Its constructor reads the regional settings; the cold pressor rows do not use it
        var timeConverter = (TimeConverter)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(TimeConverter));

        // Empty collections for the other inputs: only the cold pressor maneuver is calculated.
        Jalmetor.NovaScope.Model.GAT.Calculations.CalculateManeuverResults.CalculateResults(
            [coldPressor], [], new AllExecutedManeuvers(), timeConverter, [], []);

        // Five rows: the timed steps give Baseline, Cold pressor and Post cold pressor, each after
        // the first also less Baseline; the two user-controlled steps give none, and labels differ
        // from step descriptions.
        Assert.Equal(
            new[] { "Baseline", "Cold pressor", "Cold pressor - Baseline", "Post cold pressor", "Post cold pressor - Baseline" },
            coldPressor.ManeuverResults.ManeuverStepResults.Select(r => r.Description));
    }

    [Fact]
    public void TimeAxisSamplesReadBackAsStoredWhenKeptInMemoryAndAfterReconnectingToTheirFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), $"largelist-{Guid.NewGuid()}");
        Directory.CreateDirectory(folder);
        // Its constructor reads the regional settings, which hold WPF types; a zero base keeps relative times as they are
        var timeConverter = (TimeConverter)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(TimeConverter));

        // Live samples flushed without writing them stay in memory, even past the purge limit
        using (var live = new LargeListContainer(Path.Combine(folder, "live.dat")) { TimeConverter = timeConverter })
        {
            live.XData.ConnectToDataStorage();
            // Values 1 to 30001, so index i holds i + 1.
            for (int time = 1; time <= 30001; time++)
                live.XData.InsertSourceValue(time);
            // False keeps the values in memory: nothing is only on disk, and index 5 reads 6.
            live.XData.Flush(false);
            Assert.Equal(0, live.XData.SourceDataCountOnlyOnDisk);
            Assert.Equal(6, live.XData.GetSourceValue(5));
        }

        string file = Path.Combine(folder, "recorded.dat");
        // The review below reads these 100 values back from this file after the container is
        // disposed.
        using (var recorded = new LargeListContainer(file) { TimeConverter = timeConverter })
        {
            recorded.XData.ConnectToDataStorage();
            for (int time = 1; time <= 100; time++)
                recorded.XData.InsertSourceValue(time);
        }

        // A stored file opens read-only and is read through its cache, before and after reconnecting
        using (var review = new LargeListContainer(file) { TimeConverter = timeConverter })
        {
            review.XData.ConnectToDataStorage();
            // Index 2 holds 3, read from the stored file.
            Assert.Equal(3, review.XData.GetSourceValue(2));
            review.XData.DisconnectFromStorage();
            review.XData.ConnectToDataStorage();
            // After reconnecting, index 3 still reads 4.
            Assert.Equal(4, review.XData.GetSourceValue(3));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ALicenceFileInstallIsRefusedWithoutAKey()
    {
        string folder = Path.Combine(Path.GetTempPath(), $"licence-{Guid.NewGuid()}");
        Directory.CreateDirectory(folder);
        string licenceFile = Path.Combine(folder, "update.v2c");
        // A licence file placed in the folder the install reads from.
        File.WriteAllText(licenceFile, "<hasp_info/>");
        // Its constructor reads the system settings, which hold WPF types; the install does not use them
        var manager = (LicenseManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(LicenseManager));

        // The install looks for the licence file in the given folder and returns its outcome text
        // through the out parameter.
        LicenseInstallResult result = manager.InstallLicenseFile(folder, out string resultText);

        Assert.Equal(LicenseInstallResult.LicenseInstallFailed, result);
        Assert.Equal("KeyNotFound", resultText);
        Assert.False(manager.LicenseFileInstalled);
        // A failed install leaves the file where it was.
        Assert.True(File.Exists(licenceFile));
        Directory.Delete(folder, true);
    }
}
