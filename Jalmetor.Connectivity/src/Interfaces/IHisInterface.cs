using Jalmetor.Connectivity.Enums;

namespace Jalmetor.Connectivity.Interfaces;

public interface IHisInterface
{
    EHisListenerState ListenerStatus { get; }

    /// <summary>
    /// Whether this HIS integration is enabled. This shall be used to decide whether to call <see cref="StartListening"/>, <see cref="GetSchedule"/>
    /// and <see cref="SendMeasurement"/>. This property is informational and does not (must not) block/enable the ability to open a modal.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Listens for any waiting patients. This method shall use the settings given by the <see cref="UpdateSettings"/> method.
    /// </summary>
    void StartListening();

    /// <summary>
    /// Counterpart of StartListening; progress is visible through ListenerStatus.
    /// </summary>
    void StopListening();

    /// <summary>
    /// Updates all settings - usually the callee should only re-initialize stuff that has been changed. This method triggers processing
    /// of the given settings which can take long (e.g. looking up the local IP addresses).
    /// </summary>
    void UpdateSettings(IHisSettings settings);

    /// <summary>
    /// Returns the scheduled examinations between the given start and end times.
    /// </summary>
    List<WorkItem> GetSchedule(DateTime from, DateTime to);

    /// <summary>
    /// Sends the PDF report for the given work item and returns how the send ended instead of
    /// throwing.
    /// </summary>
    ESendResult SendMeasurement(WorkItem workItem, string pdfFile, Version? reportVersion);

    /// <summary>
    /// Checks to be conducted before/while the user is modifying settings. The callee may even update the displayed
    /// settings (i.e. suggest other settings).
    /// </summary>
    bool AreListenerSettingsValid(IHisSettings settings);

    /// <summary>
    /// Checks to be conducted before/while the user is modifying settings. The callee may even update the displayed
    /// settings (i.e. suggest other settings).
    /// </summary>
    bool AreSenderSettingsValid(IHisSettings settings);

    /// <summary>
    /// Returns null when no work item with this id is known.
    /// </summary>
    WorkItem? GetWorkItemById(string id);

    void DeleteLocalFiles();
}
