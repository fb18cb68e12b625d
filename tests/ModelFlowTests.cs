using Jalmetor.Algorithms.ModelFlow;
using Xunit;

namespace Jalmetor.Tests;

// One class: the native model is a single instance, so these tests must not run in parallel.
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

    private static ModelFlowAPI CreateModel(double sampleRate)
    {
        var model = sampleRate == 200 ? new ModelFlowAPI() : new ModelFlowAPI(sampleRate);
        model.InitModel();
        model.PressureType = EPressureType.Finger;
        model.CalibrateFlowFactor = 100;
        model.PatientData.Gender = EGender.Male;
        model.PatientData.Age_years = 40;
        model.PatientData.Weight_kg = 70;
        model.PatientData.Length_cm = 175;
        return model;
    }

    // Feeds the wave for the given time; returns the number of beats reported and the delay in
    // samples from the last beat's upstroke to the sample that reported it
    private static (int Beats, double Delay) Feed(ModelFlowAPI model, double sampleRate, double fromSeconds, double seconds)
    {
        int beats = 0;
        double delay = double.NaN;
        for (int i = 0; i < (int)(seconds * sampleRate); i++)
        {
            model.CalcModelFlow(Pressure(fromSeconds + i / sampleRate));
            ModelFlowOutputs outputs = model.Outputs;
            if (outputs.PressureDerived.NewData)
            {
                beats++;
                delay = outputs.SampleIndex.Index - outputs.PressureDerived.TimeUpstroke_s / outputs.SampleIndex.SampleTime_sec;
            }
        }

        return (beats, delay);
    }

    [Fact]
    public void APressureWaveGivesItsHeartRateAndPressures()
    {
        ModelFlowAPI model = CreateModel(200);

        (int beats, double delay) = Feed(model, 200, 0, 20);

        PressureDerived beat = model.Outputs.PressureDerived;
        Hemodynamics hemodynamics = model.Outputs.Hemodynamics;
        Assert.NotEqual(new Version(), model.Version);
        Assert.InRange(beats, 23, 25);
        Assert.Equal(75, beat.HR_beats_per_min, 0.5);
        Assert.Equal(800, beat.IBI_ms, 5.0);
        Assert.Equal(120, beat.SysFinAP_mmHg, 1.0);
        Assert.Equal(80, beat.DiaFinAP_mmHg, 1.0);
        Assert.InRange(beat.MapFinAP_mmHg, 81, 119);
        Assert.Equal(beat.SysReBAP_mmHg * beat.HR_beats_per_min, beat.RPP_mmHg_per_min, 1.0);
        Assert.Equal(hemodynamics.SV_ml * beat.HR_beats_per_min / 1000, hemodynamics.CO_l_per_min, 0.01);
        Assert.Equal(0.007184 * Math.Pow(70, 0.425) * Math.Pow(175, 0.725), model.Outputs.Indexed.BSA_m2, 0.001);
        // A beat is reported once the next one starts: its values belong to its upstroke one beat back
        Assert.InRange(delay, 160, 170);
    }

    [Fact]
    public void ACuffCalibrationMovesTheBrachialPressuresOntoTheCuffValues()
    {
        ModelFlowAPI model = CreateModel(200);
        Feed(model, 200, 0, 5);

        model.CalibratePressureActive = false;
        model.CalibratePressureSYSInMmHg = 130;
        model.CalibratePressureDIAInMmHg = 85;
        model.CalibratePressureCalcNow = true;
        Feed(model, 200, 5, 5);

        PressureDerived beat = model.Outputs.PressureDerived;
        Assert.False(model.CalibratePressureCalcNow);
        Assert.Equal(10, beat.DeltaSYSreBAP_mmHg, 1.0);
        Assert.Equal(130, beat.SysReBAP_mmHg, 1.0);
        Assert.Equal(85, beat.DiaReBAP_mmHg, 1.0);
        Assert.Equal(120, beat.SysFinAP_mmHg, 1.0);
    }

    [Fact]
    public void AnInputRateOtherThan200HzIsResampledAndEachBeatReportedOnce()
    {
        ModelFlowAPI model = CreateModel(1000);

        int beats = Feed(model, 1000, 0, 20).Beats;

        Assert.Equal(4, model.SampleDelay);
        Assert.InRange(beats, 23, 25);
        Assert.Equal(75, model.Outputs.PressureDerived.HR_beats_per_min, 0.5);
        Assert.Equal(120, model.Outputs.PressureDerived.SysFinAP_mmHg, 1.0);
    }
}
