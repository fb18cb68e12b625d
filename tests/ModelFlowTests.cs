using Jalmetor.Algorithms.ModelFlow;
using Xunit;

namespace Jalmetor.Tests;

public class ModelFlowTests
{
    // A finger pressure wave of 75 beats/min (800 ms) between 80 and 120 mmHg: a quick rise to the
    // systolic peak, then an exponential fall back to the diastolic foot.
    private static double Pressure(double t)
    {
        double phase = t / 0.8 % 1.0;
        double shape = phase < 0.15
            ? Math.Sin(Math.PI / 2 * phase / 0.15)
            : (Math.Exp(-4 * (phase - 0.15)) - Math.Exp(-4 * 0.85)) / (1 - Math.Exp(-4 * 0.85));
        return 80 + 40 * shape;
    }

    // Feeds the wave at 200 Hz for the given time; returns the number of beats reported
    private static int Feed(ModelFlowAPI model, double fromSeconds, double seconds)
    {
        int beats = 0;
        for (int i = 0; i < (int)(seconds * 200); i++)
        {
            model.CalcModelFlow(Pressure(fromSeconds + i / 200.0));
            if (model.Outputs.PressureDerived.NewData)
            {
                beats++;
            }
        }

        return beats;
    }

    [Fact]
    public void APressureWaveGivesItsBeatsAndACuffCalibrationReachesTheModel()
    {
        // As CalcModelFlow uses it: 200 Hz, patient data, then a cuff result passed on once
        ModelFlowAPI model = new();
        model.InitModel();
        model.PressureType = EPressureType.Finger;
        model.CalibrateFlowFactor = 100;
        model.PatientData.Gender = EGender.Male;
        model.PatientData.Age_years = 40;
        model.PatientData.Weight_kg = 70;
        model.PatientData.Length_cm = 175;

        int beats = Feed(model, 0, 20);

        PressureDerived beat = model.Outputs.PressureDerived;
        Assert.NotEqual(new Version(), model.Version);
        Assert.InRange(beats, 23, 25);
        Assert.Equal(75, beat.HR_beats_per_min, 0.5);
        Assert.Equal(120, beat.SysFinAP_mmHg, 1.0);
        Assert.Equal(80, beat.DiaFinAP_mmHg, 1.0);
        Assert.True(model.Outputs.Indexed.BSA_m2 > 0);

        model.CalibratePressureActive = false;
        model.CalibratePressureCalcNow = true;
        model.CalibratePressureSYSInMmHg = 130;
        model.CalibratePressureDIAInMmHg = 85;
        Feed(model, 20, 5);

        beat = model.Outputs.PressureDerived;
        Assert.False(model.CalibratePressureCalcNow);
        Assert.Equal(130, beat.SysReBAP_mmHg, 1.0);
        Assert.Equal(85, beat.DiaReBAP_mmHg, 1.0);
        Assert.Equal(120, beat.SysFinAP_mmHg, 1.0);
    }
}
