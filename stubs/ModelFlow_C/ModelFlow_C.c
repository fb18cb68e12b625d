/*
 * Stand-in for the native ModelFlow library (Jalmetor.Algorithms.ModelFlow_C.dll) that
 * Jalmetor.Algorithms.ModelFlow calls through DllImport. The library itself is not available;
 * this is a plain replacement written from the wrapper's calls and structures. It exports the
 * five functions the wrapper calls and computes its outputs from the pressure samples (200 Hz):
 * beat detection on the upstroke, per-beat pressures, interval, heart rate, dP/dt, SPTI/DPTI,
 * a brachial reconstruction with the cuff calibration (two-point level and gain), an aortic
 * reconstruction (first-order low-pass), and a Windkessel/pulse-contour estimate of stroke
 * volume, cardiac output, resistance, compliance and the indexed values. The model constants
 * are plausible adult values, not a clinical method.
 */
#include <math.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

/* Structures: field for field the layout of the wrapper's S* structures */
typedef struct { unsigned char Major, Minor, Build, Beta; } SVersion;

typedef struct { int Gender; int Age_years; int Weight_kg; int Length_cm; } SPatient;
typedef struct { int PressureType; double Pressure_mmHg; } SPressure;
typedef struct
{
    int CalActive;
    double CalSYS_mmHg;
    double CalDIA_mmHg;
    int CalCalcNow;
    unsigned int CalSetReadSlot;
    unsigned int CalSetWriteSlot;
    unsigned int CalResetSlot;
} SCalibratePressure;
typedef struct { double CalFlowFactor_perc; } SCalibrateFlow;
typedef struct { double Ventilation; } SVentilation;
typedef struct
{
    SPatient Patient;
    SPressure Pressure;
    SCalibratePressure CalibratePressure;
    SCalibrateFlow CalibrateFlow;
    SVentilation Ventilation;
} SModelFlowInputs;

typedef struct { double SampleTime_sec; unsigned int Index; } SSampleIndex;
typedef struct
{
    int ReBAPDelay_samples;
    double ReBAP_mmHg;
    int ReAoPDelay_samples;
    double ReAoP_mmHg;
    int FlowDelay_samples;
    double Flow_l_per_min;
} SReconstructed;
typedef struct { int DetectPhysiocalActive; int DetectNoBeat; int DetectFalseBeat; } SDetection;
typedef struct
{
    int NewData;
    double TimeUpstroke_s;
    double DeltaSYSreBAP_mmHg;
    double SysReBAP_mmHg, DiaReBAP_mmHg, MapReBAP_mmHg;
    double SysFinAP_mmHg, DiaFinAP_mmHg, MapFinAP_mmHg;
    double IBI_ms;
    double HR_beats_per_min;
    double Dpdt_mmHg_per_s;
    double RPP_mmHg_per_min;
    double SPTI_mmHg_s;
    double DPTI_mmHg_s;
    double DPTI_per_SPTI;
} SPressureDerived;
typedef struct
{
    int NewData;
    double TimeUpstroke_s;
    double SV_ml, CO_l_per_min, LVET_ms, Zao_MU, Cwk_ml_per_mmHg, Rp_MU, TPR_MU, MaxAortaArea_mm2, SPV, PPV, SVV;
} SHemodynamics;
typedef struct { double BSA_m2, SVI_ml_per_m2, CI_l_per_min_m2, TPRI_MU_m2; } SIndexed;
typedef struct
{
    SSampleIndex SampleIndex;
    SReconstructed Reconstructed;
    SDetection Detection;
    SPressureDerived PressureDerived;
    SHemodynamics Hemodynamics;
    SIndexed Indexed;
} SModelFlowOutputs;

/* Model constants */
#define SAMPLE_TIME 0.005           /* s, 200 Hz */
#define RING 1024                   /* samples kept, 5.12 s */
#define SLOTS 8                     /* calibration slots */
#define HISTORY 8                   /* beats for the variations SPV, PPV, SVV */
#define MIN_SLOPE 100.0             /* mmHg/s, least upstroke slope */
#define REFRACTORY 50               /* samples (250 ms) between upstrokes */
#define FOOT_SEARCH 40              /* samples (200 ms) searched back for the foot */
#define MIN_IBI 250.0               /* ms */
#define MAX_IBI 2500.0              /* ms */
#define NO_BEAT_S 3.0               /* s without upstroke */
#define AORTA_TAU 0.03              /* s, low-pass of the aortic reconstruction */
#define BLOOD_DENSITY 1060.0        /* kg/m3 */
#define PA_PER_MMHG 133.322

static SModelFlowInputs inputs = { { 0, 0, 0, 0 }, { 3, 0.0 }, { 0, 0.0, 0.0, 0, 1, 1, 0 }, { 100.0 }, { 0.0 } };
static SModelFlowOutputs outputs;

static struct
{
    unsigned int count;
    double fin[RING], bap[RING], aop[RING];
    long lastUpstroke, lastFoot;
    double previousSlope, maxSlope;
    double footAop, lvetMs, zao;
    double lastSysFin, lastDiaFin;
    int calibrationPending;
    double calibrationSys, calibrationDia;
    double sys[HISTORY], pp[HISTORY], sv[HISTORY];
    int beats;
} state;

static double gain[SLOTS] = { 1, 1, 1, 1, 1, 1, 1, 1 };
static double offset[SLOTS], delta[SLOTS];

EXPORT SVersion finGetVersion(void)
{
    SVersion version = { 1, 0, 0, 0 };
    return version;
}

EXPORT SModelFlowInputs *finGetAccesToInputs(void) { return &inputs; }

EXPORT SModelFlowOutputs *finGetAccesToOutputs(void) { return &outputs; }

EXPORT void finInitModel(void)
{
    memset(&state, 0, sizeof state);
    state.lastUpstroke = -1;
    state.lastFoot = -1;
    memset(&outputs, 0, sizeof outputs);
    outputs.SampleIndex.SampleTime_sec = SAMPLE_TIME;
}

static double at(const double *ring, long index) { return ring[index % RING]; }

/* Spread of the last beats in percent of their mean */
static double variation(const double *values, int count)
{
    double min = values[0], max = values[0], sum = 0;
    for (int i = 0; i < count; i++)
    {
        if (values[i] < min) min = values[i];
        if (values[i] > max) max = values[i];
        sum += values[i];
    }
    return sum != 0 ? (max - min) / (sum / count) * 100.0 : 0.0;
}

/* The beat from foot a up to foot b is complete: its pressures and hemodynamics */
static void completeBeat(long a, long b)
{
    SPressureDerived *pd = &outputs.PressureDerived;
    SHemodynamics *hd = &outputs.Hemodynamics;
    SPatient *patient = &inputs.Patient;
    long n = b - a, peak = a;
    double sysF = -INFINITY, diaF = INFINITY, sumF = 0, sysB = -INFINITY, diaB = INFINITY, sumB = 0;
    double sysA = -INFINITY, diaA = INFINITY;

    for (long i = a; i < b; i++)
    {
        double f = at(state.fin, i), p = at(state.bap, i), o = at(state.aop, i);
        if (f > sysF) { sysF = f; peak = i; }
        if (f < diaF) diaF = f;
        if (p > sysB) sysB = p;
        if (p < diaB) diaB = p;
        if (o > sysA) sysA = o;
        if (o < diaA) diaA = o;
        sumF += f;
        sumB += p;
    }

    double ibi = n * SAMPLE_TIME * 1000.0;
    double hr = 60000.0 / ibi;
    double upstroke = (peak - a) * SAMPLE_TIME;

    /* Ejection time from the heart rate */
    double lvet = patient->Gender == 2 ? 418.0 - 1.6 * hr : patient->Gender == 1 ? 413.0 - 1.7 * hr : 415.5 - 1.65 * hr;
    if (lvet > 0.9 * ibi) lvet = 0.9 * ibi;
    long ejection = a + (long)(lvet / 1000.0 / SAMPLE_TIME + 0.5);

    double spti = 0, dpti = 0, systolicArea = 0;
    for (long i = a; i < b; i++)
    {
        double o = at(state.aop, i);
        if (i < ejection) { spti += o * SAMPLE_TIME; systolicArea += (o - diaA) * SAMPLE_TIME; }
        else dpti += o * SAMPLE_TIME;
    }

    pd->NewData = 1;
    pd->TimeUpstroke_s = a * SAMPLE_TIME;
    pd->SysFinAP_mmHg = sysF;
    pd->DiaFinAP_mmHg = diaF;
    pd->MapFinAP_mmHg = sumF / n;
    pd->SysReBAP_mmHg = sysB;
    pd->DiaReBAP_mmHg = diaB;
    pd->MapReBAP_mmHg = sumB / n;
    pd->IBI_ms = ibi;
    pd->HR_beats_per_min = hr;
    pd->Dpdt_mmHg_per_s = upstroke > 0 ? (sysB - diaB) / upstroke : 0;
    pd->RPP_mmHg_per_min = sysB * hr;
    pd->SPTI_mmHg_s = spti;
    pd->DPTI_mmHg_s = dpti;
    pd->DPTI_per_SPTI = spti > 0 ? dpti / spti : 0;

    /* Windkessel: aortic area and pulse wave velocity by age, gender and body size give the
       characteristic impedance; the systolic area over it is the stroke volume */
    double bsa = patient->Weight_kg > 0 && patient->Length_cm > 0
        ? 0.007184 * pow(patient->Weight_kg, 0.425) * pow(patient->Length_cm, 0.725) : 0;
    double area = 400.0 * (bsa > 0 ? bsa / 1.8 : 1.0) * (1.0 + 0.005 * (patient->Age_years - 40)) * (patient->Gender == 2 ? 0.85 : 1.0);
    double pwv = fmax(4.0, 5.0 + 0.1 * (patient->Age_years - 20));
    double zao = BLOOD_DENSITY * pwv / (area * 1e-6) / PA_PER_MMHG * 1e-6;
    double sv = systolicArea / zao * inputs.CalibrateFlow.CalFlowFactor_perc / 100.0;
    double co = sv * hr / 1000.0;
    double tpr = co > 0 ? pd->MapReBAP_mmHg / (co * 1000.0 / 60.0) : 0;

    state.sys[state.beats % HISTORY] = sysB;
    state.pp[state.beats % HISTORY] = sysB - diaB;
    state.sv[state.beats % HISTORY] = sv;
    state.beats++;
    int history = state.beats < HISTORY ? state.beats : HISTORY;

    hd->NewData = 1;
    hd->TimeUpstroke_s = a * SAMPLE_TIME;
    hd->SV_ml = sv;
    hd->CO_l_per_min = co;
    hd->LVET_ms = lvet;
    hd->Zao_MU = zao;
    hd->Cwk_ml_per_mmHg = sysA > diaA ? sv / (sysA - diaA) : 0;
    hd->TPR_MU = tpr;
    hd->Rp_MU = tpr - zao;
    hd->MaxAortaArea_mm2 = area;
    hd->SPV = variation(state.sys, history);
    hd->PPV = variation(state.pp, history);
    hd->SVV = variation(state.sv, history);

    outputs.Indexed.BSA_m2 = bsa;
    outputs.Indexed.SVI_ml_per_m2 = bsa > 0 ? sv / bsa : 0;
    outputs.Indexed.CI_l_per_min_m2 = bsa > 0 ? co / bsa : 0;
    outputs.Indexed.TPRI_MU_m2 = tpr * bsa;

    state.lvetMs = lvet;
    state.zao = zao;
    state.lastSysFin = sysF;
    state.lastDiaFin = diaF;
}

EXPORT void finCalcModelFlow(void)
{
    SCalibratePressure *cal = &inputs.CalibratePressure;
    long index = state.count++;
    double p = inputs.Pressure.Pressure_mmHg;

    outputs.SampleIndex.Index = (unsigned int)index;
    outputs.SampleIndex.SampleTime_sec = SAMPLE_TIME;
    outputs.PressureDerived.NewData = 0;
    outputs.Hemodynamics.NewData = 0;

    /* Calibration: a cuff reading maps the last beat's finger systolic and diastolic pressure
       onto the cuff's values in the write slot; the read slot is applied */
    if (cal->CalResetSlot)
    {
        for (int s = 0; s < SLOTS; s++) { gain[s] = 1; offset[s] = 0; delta[s] = 0; }
    }
    if (cal->CalCalcNow)
    {
        state.calibrationPending = 1;
        state.calibrationSys = cal->CalSYS_mmHg;
        state.calibrationDia = cal->CalDIA_mmHg;
        cal->CalCalcNow = 0;
    }
    if (state.calibrationPending && state.lastSysFin > state.lastDiaFin)
    {
        unsigned int w = cal->CalSetWriteSlot % SLOTS;
        gain[w] = (state.calibrationSys - state.calibrationDia) / (state.lastSysFin - state.lastDiaFin);
        offset[w] = state.calibrationSys - gain[w] * state.lastSysFin;
        delta[w] = state.calibrationSys - state.lastSysFin;
        state.calibrationPending = 0;
    }
    unsigned int r = cal->CalSetReadSlot % SLOTS;
    double bap = gain[r] * p + offset[r];
    double aop = index == 0 ? bap : at(state.aop, index - 1) + (bap - at(state.aop, index - 1)) * SAMPLE_TIME / (AORTA_TAU + SAMPLE_TIME);

    state.fin[index % RING] = p;
    state.bap[index % RING] = bap;
    state.aop[index % RING] = aop;
    outputs.PressureDerived.DeltaSYSreBAP_mmHg = delta[r];
    outputs.Reconstructed.ReBAP_mmHg = bap;
    outputs.Reconstructed.ReAoP_mmHg = aop;

    /* Upstroke: the slope crosses a threshold that follows the steepest recent slope */
    double slope = index >= 3 ? (p - at(state.fin, index - 3)) / (3 * SAMPLE_TIME) : 0;
    state.maxSlope = fmax(state.maxSlope * 0.998, slope);
    double threshold = fmax(0.4 * state.maxSlope, MIN_SLOPE);

    if (state.previousSlope <= threshold && slope > threshold && (state.lastUpstroke < 0 || index - state.lastUpstroke > REFRACTORY))
    {
        long foot = index;
        for (long i = index; i >= 0 && i >= index - FOOT_SEARCH && i > state.lastFoot; i--)
        {
            if (at(state.fin, i) < at(state.fin, foot)) foot = i;
        }

        if (state.lastFoot >= 0)
        {
            double ibi = (foot - state.lastFoot) * SAMPLE_TIME * 1000.0;
            int valid = ibi >= MIN_IBI && ibi <= MAX_IBI && index - state.lastFoot < RING;
            if (valid) completeBeat(state.lastFoot, foot);
            outputs.Detection.DetectFalseBeat = !valid;
        }

        state.lastUpstroke = index;
        state.lastFoot = foot;
        state.footAop = at(state.aop, foot);
    }
    state.previousSlope = slope;

    /* Flow: the pulse contour over the characteristic impedance during ejection */
    double flow = 0;
    if (state.lastFoot >= 0 && state.zao > 0 && (index - state.lastFoot) * SAMPLE_TIME * 1000.0 < state.lvetMs)
    {
        flow = fmax(0, aop - state.footAop) / state.zao * inputs.CalibrateFlow.CalFlowFactor_perc / 100.0 * 60.0 / 1000.0;
    }
    outputs.Reconstructed.Flow_l_per_min = flow;

    outputs.Detection.DetectNoBeat = (index - (state.lastUpstroke < 0 ? 0 : state.lastUpstroke)) * SAMPLE_TIME > NO_BEAT_S;
    outputs.Detection.DetectPhysiocalActive = 0;
}
