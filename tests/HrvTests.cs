/*
 * Checks the heart rate variability path: beats with known RR intervals go through
 * EcgApi.FilterBeatList, then HrvApi computes time domain values, band powers and a periodogram.
 * The filter writes the number of kept beats back through its ref argument, and that count is
 * passed on to the HRV calls together with the filtered list.
 */
using Jalmetor.Algorithms.AT;
using Jalmetor.Algorithms.AT.Model;
using Xunit;

namespace Jalmetor.Tests;

public class HrvTests
{
    // RR = 1000 + 100 sin(2 pi i / 10) ms: a 0.1 Hz oscillation with SDNN 70.7 ms, RMSSD 43.7 ms and 4 of 10
    // successive differences above 50 ms
    private static List<Beat> SyntheticBeats(int count)
    {
        List<Beat> beats = new();
        int position = 0;
        for (int i = 0; i < count; i++)
        {
            // X holds the RR interval in ms and Position the running sum; for i = 2, for example,
            // rr = round(1000 + 100 × 0.951) = 1095.
            int rr = (int)Math.Round(1000 + 100 * Math.Sin(2 * Math.PI * i / 10));
            position += rr;
            beats.Add(new Beat { X = rr, Position = position, Classification = 1 });
        }

        return beats;
    }

    [Fact]
    public void HrvOfAnRrSeriesWithAKnownOscillation()
    {
        int nrOfBeats = 0;
        // All 300 ordered, classification 1 beats are kept, so the count written back is 300 and
        // nothing is reported as removed.
        List<Beat> beats = EcgApi.FilterBeatList(SyntheticBeats(300), ref nrOfBeats, 1000);
        IList<Beat> removed = new List<Beat>();

        HrvParameters hrv = HrvApi.CalculateHrvParameters(beats, nrOfBeats, ref removed);

        Assert.Equal(300, nrOfBeats);
        Assert.Empty(removed);
        Assert.Equal(70.7, hrv.TimeDomain.SDNN, 0.5);
        Assert.Equal(43.7, hrv.TimeDomain.RMSDD, 0.5);
        Assert.Equal(40, hrv.TimeDomain.PNN50, 0.5);
        // At about one beat per second, a 10-beat period is 10 s, or 0.1 Hz, which lies in the LF
        // band. Nearly all the power therefore lands there, and HF and VLF stay below a twentieth
        // of it.
        Assert.Equal(5000, hrv.FrequencyDomain.LF, 500.0);
        Assert.True(hrv.FrequencyDomain.LF > 20 * hrv.FrequencyDomain.HF);
        Assert.True(hrv.FrequencyDomain.LF > 20 * hrv.FrequencyDomain.VLF);

        double[] psd = HrvApi.CalculatePeriodogram(beats, nrOfBeats, SpecatrogramRangeType.TimeRange);
        // The bin width is the maximum frequency divided by the number of bins. The index of the
        // largest bin times that width must lie within one bin of 0.1 Hz.
        double binHz = HrvApi.MaxFrequencyHz / psd.Length;
        Assert.Equal(0.1, Array.IndexOf(psd, psd.Max()) * binHz, binHz);
    }

    [Fact]
    public void FilterDropsAbnormalOutOfRangeAndEctopicBeatsButFollowsALastingRateChange()
    {
        List<Beat> beats = new();
        int position = 0;
        // Position is advanced by rr before the beat is stored, so each beat's Position is the end
        // of its own interval.
        void Add(int rr, int classification = 1) => beats.Add(new Beat { X = rr, Position = position += rr, Classification = classification });

        for (int i = 0; i < 10; i++) Add(1000);
        Add(600);                  // premature beat
        Add(1400);                 // compensatory pause
        Add(1000, classification: 2);
        Add(3000);                 // too long
        for (int i = 0; i < 10; i++) Add(1000);
        for (int i = 0; i < 20; i++) Add(600); // the rate rises and stays
        int nrOfBeats = 0;

        // The beats are passed newest first, yet the asserts expect the result sorted by Position.
        // Of the 20 beats at 600 ms, four are dropped before the filter follows the new rate.
        List<Beat> kept = EcgApi.FilterBeatList(beats.AsEnumerable().Reverse().ToList(), ref nrOfBeats, 1000);

        Assert.Equal(kept.Count, nrOfBeats);
        Assert.Equal(kept.OrderBy(b => b.Position), kept);
        Assert.DoesNotContain(kept, b => b.X != 1000 && b.X != 600);
        Assert.Equal(20, kept.Count(b => b.X == 1000));
        Assert.Equal(16, kept.Count(b => b.X == 600));
    }

    [Fact]
    public void TooFewBeatsGiveNaNAndAnEmptySpectrum()
    {
        List<Beat> beats = SyntheticBeats(2);
        IList<Beat> removed = new List<Beat>();

        // Two beats are too few for the statistics: SDNN and the LF/HF ratio come back as NaN, and
        // every periodogram bin is zero.
        HrvParameters hrv = HrvApi.CalculateHrvParameters(beats, beats.Count, ref removed);

        Assert.True(double.IsNaN(hrv.TimeDomain.SDNN) && double.IsNaN(hrv.FrequencyDomain.LFHFRatio));
        Assert.All(HrvApi.CalculatePeriodogram(beats, beats.Count, SpecatrogramRangeType.MovingWindow), p => Assert.Equal(0, p));
    }
}
