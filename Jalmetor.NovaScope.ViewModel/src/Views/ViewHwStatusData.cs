using System;
using System.Windows.Input;
using System.Windows.Media;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface.SpO2;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.ViewModel.Views;

/// <summary>
/// Holds the hardware status data for one specific device.
/// </summary>
public class ViewHwStatusData : ViewBase
{
    /// <summary>
    /// Holds the hardware status data.
    /// </summary>
    private readonly IHwStatus hwStatusData;

    /// <summary>
    /// A reference to <see cref="ViewHardware"/>.
    /// </summary>
    private readonly ViewHardware viewHardware;

    /// <summary>
    /// Defines the color brush used when there is no error or warning.
    /// </summary>
    private static readonly Brush BrushOk = new SolidColorBrush(Color.FromRgb(131, 165, 121));

    /// <summary>
    /// Defines the color brush used when a warning is reported.
    /// </summary>
    private static readonly Brush BrushWarning = new SolidColorBrush(Color.FromRgb(255, 140, 000));

    /// <summary>
    /// Defines the color brush used when an error is reported.
    /// </summary>
    private static readonly Brush BrushError = new SolidColorBrush(Color.FromRgb(196, 108, 108));

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewHwStatusData"/> class.
    /// </summary>
    /// <param name="viewHardware">The control that shows the status flag for this widget.</param>
    /// <param name="viewManager">The view manager to use for scheduling.</param>
    /// <param name="hwStatusData">The status for this hardware device.</param>
    public ViewHwStatusData(ViewHardware viewHardware, IViewManager viewManager, IHwStatus hwStatusData)
        : base(null)
    {
        this.viewHardware = viewHardware;
        this.hwStatusData = hwStatusData;
        // Freezing makes the shared static brushes read-only, so instances can use them from any
        // thread. Freezing a brush that is already frozen has no effect, so running this again in
        // later constructors is harmless.
        BrushOk.Freeze();
        BrushWarning.Freeze();
        BrushError.Freeze();
        // With no view manager, Confirm stays null and the item cannot be confirmed from the UI.
        if (viewManager == null)
        {
            return;
        }
        // Confirming is allowed only while an error is present. The clear step is run through the
        // view manager's Dispatch, not directly.
        Confirm = new RelayCommand(
            _ => HasError,
            _ => viewManager.Dispatch(DoConfirm));
    }

    /// <summary>
    /// Gets the view model manager; this item has none.
    /// </summary>
    public ViewModelManager ViewModelManager => null;

    /// <summary>
    /// Gets a value indicating whether the hardware status has been confirmed.
    /// </summary>
    public bool IsConfirmed { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the hardware has an error.
    /// </summary>
    public bool HasError => hwStatusData is { HasError: true };

    /// <summary>
    /// Gets a value indicating whether the hardware has a warning.
    /// </summary>
    public bool HasWarning => hwStatusData is { HasWarning: true };

    /// <summary>
    /// Gets the device type.
    /// </summary>
    public ESignalSourceIdentifier DeviceTypeOfOrigin
    {
        get
        {
            // Without status data or an origin, the device type is reported as None.
            if (hwStatusData?.Origin == null)
            {
                return ESignalSourceIdentifier.None;
            }

            return hwStatusData.Origin.DeviceType;
        }
    }

    /// <summary>
    /// Gets the time up to the millisecond when the last alarm changed.
    /// This time is set based on the activation of the alarm (the raising or
    /// falling edge in the monitor signal).
    /// </summary>
    public DateTime ActiveSystemTime => hwStatusData?.ActiveSystemTime ?? default;

    /// <summary>
    /// Gets the active system time in short string format.
    /// </summary>
    public string ActiveSystemTimeString => hwStatusData?.ActiveSystemTime.ToString(
            LanguageStore.Instance.TimeFormat,
            LanguageStore.Instance.CurrentCulture).Trim() ?? "00:00:00";

    /// <summary>
    /// Gets the absolute time at the last change in seconds since 1/1/1970.
    /// </summary>
    public double AbsoluteTime => hwStatusData?.AbsoluteTime ?? 0;

    /// <summary>
    /// Gets the translation for the device type of this hardware status item.
    /// </summary>
    public string HwDeviceType =>
        hwStatusData != null ? LanguageStore.Instance.GetString(
            "ESignalSourceIdentifier." + ((ESignalSourceIdentifier)hwStatusData.ObjectTypeId)) : string.Empty;

    /// <summary>
    /// Gets the detailed error message.
    /// </summary>
    public string Message
    {
        get
        {
            var hwLogKey = string.Empty;

            // A disconnected device reports "NotConnected" before any error or warning is looked
            // at. A null viewHardware does not match this pattern, so it counts as connected.
            if (viewHardware is { DeviceConnected: false })
            {
                hwLogKey = $"{nameof(ViewHwStatusData)}.NotConnected";
            }
            else if (HasError)
            {
                // A key of the form "<device type>.ERROR_LOGONLY.<id>" that exists in the language
                // store marks this error as log-only. Its text is written to the log, and the
                // empty return keeps it off the screen.
                hwLogKey = $"{(ESignalSourceIdentifier?)hwStatusData?.ObjectTypeId}.ERROR_LOGONLY.{hwStatusData?.LastErrorId}";
                if (LanguageStore.Instance.ContainsKey(hwLogKey))
                {
                    hwLogKey = $"{LanguageStore.Instance.GetString(hwLogKey)}{AdditionalInfo()} (Logging only)";
                    Logger.Info(hwLogKey);
                    return string.Empty;
                }

                hwLogKey = $"{(ESignalSourceIdentifier?)hwStatusData?.ObjectTypeId}.ERROR.{hwStatusData?.LastErrorId}";
            }
            else if (HasWarning)
            {
                // This is the warning counterpart of the log-only check. A "<device
                // type>.WARNING_LOGONLY.<id>" key logs the translated text and returns an empty
                // message.
                hwLogKey = $"{(ESignalSourceIdentifier?)hwStatusData?.ObjectTypeId}.WARNING_LOGONLY.{hwStatusData?.CurrentWarningId}";
                if (LanguageStore.Instance.ContainsKey(hwLogKey))
                {
                    hwLogKey = $"{LanguageStore.Instance.GetString(hwLogKey)}{AdditionalInfo()} (Logging only)";
                    Logger.Info(hwLogKey);
                    return string.Empty;
                }

                hwLogKey = $"{(ESignalSourceIdentifier?)hwStatusData?.ObjectTypeId}.WARNING.{hwStatusData?.CurrentWarningId}";
            }

            // This is reached with an empty key only when the device is connected and has neither
            // an error nor a warning.
            if (string.IsNullOrEmpty(hwLogKey))
            {
                return string.Empty;
            }
            if (LanguageStore.Instance.ContainsKey(hwLogKey))
            {
                return $"{LanguageStore.Instance.GetString(hwLogKey)}{AdditionalInfo()}";
            }

            // No translation exists for the built key, so a generic system error is shown with a
            // code instead. For example, error id 12 gives "[E12]" and warning id 5 gives "[W5]".
            // An error takes precedence even when a warning is also set.
            var what = HasError ? $"E{hwStatusData?.LastErrorId}" : $"W{hwStatusData?.CurrentWarningId}";
            var message = LanguageStore.Instance.GetString("ViewHwStatusData.SYSTEMERROR");
            return $"{message} [{what}]";
        }
    }

    /// <summary>
    /// Gets the foreground brush.
    /// </summary>
    public Brush ForegroundBrush
    {
        get
        {
            if (HasError)
            {
                return BrushError;
            }

            if (HasWarning)
            {
                return BrushWarning;
            }

            // When there is no error or warning, the brush follows the connection state. A null
            // viewHardware or a null DeviceConnected is treated as connected and gives BrushOk.
            return viewHardware?.DeviceConnected != false ? BrushOk : BrushError;
        }
    }

    /// <summary>
    /// Gets the confirmation command.
    /// </summary>
    public ICommand Confirm { get; private set; }

    /// <summary>
    /// Sorts the array by descending date/time stamp.
    /// </summary>
    /// <param name="x">The first item to compare.</param>
    /// <param name="y">The second item to compare.</param>
    /// <returns>The result of sorting.</returns>
    public static int SortByDateTime(ViewHwStatusData x, ViewHwStatusData y)
    {
        // Items without status data compare as smaller than items with data. Items with data sort
        // newest first, so a later ActiveSystemTime comes earlier. Equal times return 0, which
        // keeps the comparison consistent.
        if (x.hwStatusData == null && y.hwStatusData == null)
        {
            return 0;
        }

        if (x.hwStatusData == null)
        {
            return -1;
        }

        if (y.hwStatusData == null)
        {
            return 1;
        }

        if (x.ActiveSystemTime == y.ActiveSystemTime)
        {
            return 0;
        }

        return x.ActiveSystemTime > y.ActiveSystemTime ? -1 : 1;
    }

    /// <summary>
    /// Confirms and clears all errors on this instance.
    /// </summary>
    public void DoConfirm()
    {
        // Clearing goes to the origin device. IsConfirmed is set even when there is no origin to
        // clear.
        hwStatusData?.Origin?.ClearError();
        IsConfirmed = true;
        UpdateUi();
    }

    /// <summary>
    /// Notifies <see cref="viewHardware"/> that its data is modified.
    /// </summary>
    protected internal override void UpdateUi()
    {
        viewHardware?.UpdateUi();
    }

    /// <summary>
    /// Returns a priority value based on a <see cref="ESignalSourceIdentifier"/>.
    /// </summary>
    /// <param name="deviceType">The device type for which to give a priority value.</param>
    /// <returns>A priority value.</returns>
    private static int ToPriority(ESignalSourceIdentifier deviceType)
    {
        // Higher values mean higher priority. A device type that is not listed gets 0, which ranks
        // below every listed type.
        switch (deviceType)
        {
            case ESignalSourceIdentifier.Ecg:
                return 100;
            case ESignalSourceIdentifier.SpO2:
                return 60;
            case ESignalSourceIdentifier.NIBPM:
                return 20;
            case ESignalSourceIdentifier.ExpansionBoard:
                return 10;
            default:
                return default;
        }
    }

    /// <summary>
    /// Gets additional info based on <see cref="hwStatusData"/>.
    /// </summary>
    /// <returns>A string with the additional info.</returns>
    private string AdditionalInfo()
    {
        // The ECG, SpO2 and expansion-board details are each added only under the condition shown.
        // Only the first matching case contributes, and every result except the empty string
        // starts with a space so it can follow the translated text.
        if (hwStatusData is IEcgStatus { MissingElectrodes: not EEcgElectrodes.None } ecg)
        {
            // This device has at least one missing electrode. Show the missing electrodes.
            return $" {ecg.MissingElectrodes}";
        }

        if (hwStatusData is ISpO2Status { CurrentWarningId: 32 } spo2)
        {
            return $" {spo2.Alarm}";
        }

        if (hwStatusData is IExpansionBoardStatus { CurrentWarningId: 4 } eb)
        {
            return $" ({eb.Temperature} °C)";
        }

        return string.Empty;
    }
}
