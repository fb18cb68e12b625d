/*
 * Alternates between cuffs by stepping through a state machine that Run advances, one step per
 * call. On each call the caller passes the device mode and active cuff, and Run returns the action
 * to perform. After the interval expires the machine asks to stop, waits for Idle mode, asks for a
 * cuff switch, and waits until the reported cuff changes. It then asks to start, waits for an
 * Idle-to-Measure transition, and returns to Idle with a fresh interval. Each waiting state
 * repeats its request after 20 calls without progress. Init sets the first deadline; before it the
 * deadline is 0, so the first Run from Idle requests a stop at once.
 */
using System;
using System.Globalization;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.NIBPM;

internal class CuffSwitchHandling
{
    private enum CuffSwitchingState
    {
        Idle,
        StoppingMeasurement,
        ChangingCuff,
        StartingMeasurement,
        Error
    }

    /// <summary>
    /// Number of Run calls a waiting state allows before it reissues its request or gives up.
    /// </summary>
    private const int MaxWaitForRetry = 20;
    private readonly int cuffSwitchIntervalSec;
    private ECuff activeCuff;
    private NibpmDeviceMode currentMode = NibpmDeviceMode.Idle;
    /// <summary>
    /// Deadline in ticks of the regional current time, set by RestartCuffSwitchingInterval.
    /// </summary>
    private long nextCuffSwitchTicks;
    private ECuff previouslyActiveCuff;
    private NibpmDeviceMode previousMode = NibpmDeviceMode.Idle;
    private CuffSwitchingState state = CuffSwitchingState.Idle;
    /// <summary>
    /// Countdown of remaining calls; reset to MaxWaitForRetry on every state change and every
    /// retry.
    /// </summary>
    private int switchToPreviousState = MaxWaitForRetry;

    internal CuffSwitchHandling(ECuffUsage cuffUsage)
    {
        // A negative usage denotes a fixed cuff and is cast straight to ECuff. A non-negative
        // usage is a number of minutes, so 15 gives an interval of 900 s.
        if ((int)cuffUsage < 0)
        {
            activeCuff = (ECuff)cuffUsage;
            cuffSwitchIntervalSec = -1;
            Logger.Info("CuffSwitchHandling active Cuff {0}", activeCuff);
        }
        else
        {
            activeCuff = ECuff.Unknown;
            cuffSwitchIntervalSec = (int)cuffUsage * 60;
            Logger.Info("CuffSwitchHandling in sec{0} active Cuff {1}", 
                cuffSwitchIntervalSec, activeCuff);
        }
    }

    /// <summary>
    /// Clamped at zero once the deadline has passed. A deadline 5 s ahead is 50,000,000 ticks,
    /// which gives 5000 ms.
    /// </summary>
    internal long TimeTillCuffSwitchMilliseconds => 
        Math.Max(
            0L,
            (long)TimeSpan
                .FromTicks(
                    nextCuffSwitchTicks -
                    SettingsManager.Instance
                        .GetSettingOnly<RegionalSettings>("RegionalSettings")
                        .CurrentTimeZoneNow.Ticks
                )
                .TotalMilliseconds);

    internal void Init()
    {
        state = CuffSwitchingState.Idle;
        RestartCuffSwitchingInterval();
    }

    internal ECuffSwitchingAction Run(NibpmDeviceMode driverMode, ECuff activeCuffParam)
    {
        // The values from the previous call are kept so the states below can detect transitions
        // between two consecutive calls.
        previousMode = currentMode;
        currentMode = driverMode;

        previouslyActiveCuff = activeCuff;
        activeCuff = activeCuffParam;

        var action = ECuffSwitchingAction.None;
        bool isInfo = false;

        switch (state)
        {
            case CuffSwitchingState.Idle:
                // wait till cuff switching period is over
                if (TimeTillCuffSwitchMilliseconds <= 0L)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: CuffSwitchingState.StoppingMeasurement {0} currentMode {1}", 
                        activeCuff, currentMode);
                    action = ECuffSwitchingAction.StopMeasurement;
                    state = CuffSwitchingState.StoppingMeasurement;
                    switchToPreviousState = MaxWaitForRetry;
                    isInfo =true;
                }
                break;
            // With the pre-decrement from 20, the stop request is repeated on the 20th consecutive
            // call that does not report Idle.
            case CuffSwitchingState.StoppingMeasurement:
                // wait till measurement is stopped
                if (currentMode == NibpmDeviceMode.Idle)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: cuff switching interval elapsed, switching to {0}", activeCuff);
                    action = ECuffSwitchingAction.SwitchCuff;
                    state = CuffSwitchingState.ChangingCuff;
                    switchToPreviousState = MaxWaitForRetry;
                    isInfo = true;
                }
                else if (--switchToPreviousState == 0)
                {
                    action = ECuffSwitchingAction.StopMeasurement;
                    switchToPreviousState = MaxWaitForRetry;
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: extra ECuffSwitchingAction.StopMeasurement");
                    isInfo = true;
                }
                break;
            // A switch counts as done on any change of the reported cuff between two calls,
            // whichever cuff it moves to.
            case CuffSwitchingState.ChangingCuff:
                // wait till device has switched to the new cuff
                if (previouslyActiveCuff != activeCuff)
                {
                    action = ECuffSwitchingAction.StartMeasurement;
                    state = CuffSwitchingState.StartingMeasurement;
                    switchToPreviousState = MaxWaitForRetry;
                    RestartCuffSwitchingInterval();
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: ChangingCuff");
                    isInfo = true;
                }
                else if (--switchToPreviousState == 0)
                {
                    action = ECuffSwitchingAction.SwitchCuff;
                    switchToPreviousState = MaxWaitForRetry;
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: extra ECuffSwitchingAction.SwitchCuff");
                    isInfo = true;
                }
                break;
            // Both conditions require Idle on the previous call and Measure on this one, so a move
            // to Measure through another mode does not match.
            case CuffSwitchingState.StartingMeasurement:
                // wait till measurement is started
                if (currentMode == NibpmDeviceMode.Measure && 
                    previousMode == NibpmDeviceMode.Idle)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: cuff switching interval elapsed, CuffSwitchingState.StartingMeasurement, switching to {0}", activeCuff);
                    RestartCuffSwitchingInterval();
                    state = CuffSwitchingState.Idle;
                    switchToPreviousState = MaxWaitForRetry;
                    isInfo = true;
                }
                else if (--switchToPreviousState == 0)
                {
                    // On timeout the machine returns to Idle without a new interval, so the next
                    // cycle waits for the deadline set when the cuff changed.
                    state = CuffSwitchingState.Idle;
                    action = ECuffSwitchingAction.StopMeasurement;
                    switchToPreviousState = MaxWaitForRetry;
                    Logger.Info(CultureInfo.InvariantCulture, 
                        "ECuffSwitchingAction: extra ECuffSwitchingAction.StopMeasurement again TimeTillCuffSwitchMilliseconds {0}", 
                        TimeTillCuffSwitchMilliseconds);
                    isInfo = true;
                }
                break;
            default:
                Logger.Info(CultureInfo.InvariantCulture, "ECuffSwitchingAction: default");
                break;
        }

        // The summary is logged only on calls that changed state or returned an action, which
        // keeps routine polling out of the log.
        if (isInfo)
        {
            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ECuffSwitchingAction: run preM {previousMode} curM {currentMode} driverM {driverMode} " +
                $"preAC {previouslyActiveCuff} AC {activeCuff} ac {activeCuffParam} ret {action} time {TimeTillCuffSwitchMilliseconds}");
        }

        return action;
    }

    private void RestartCuffSwitchingInterval()
    {
        DateTime date = SettingsManager.Instance
            .GetSettingOnly<RegionalSettings>("RegionalSettings")
            .CurrentTimeZoneNow;
        // For a fixed cuff the interval is -1, so the deadline is one second before now.
        date = date.AddSeconds(cuffSwitchIntervalSec);
        this.nextCuffSwitchTicks = date.Ticks;
    }
}
