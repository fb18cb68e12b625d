/*
 * Backs the CRT settings dialog. It builds the list of selectable ECG leads from the connected
 * cable and preselects the lead of the first signal in the first waveform graph. It also drives
 * the expansion board speaker volume and test tone. Every volume change goes through
 * SetSpeakerVolume, which clamps the value to 0–100, stores it in the protocol settings and sends
 * it to the board. UpdateSettings swaps in new settings objects and rebuilds the leads, and
 * activating the view re-sends the stored volume and refreshes every binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Crt;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.CRT
{
    /// <summary>
    /// Holds references to the settings objects; UpdateSettings can replace them while the view
    /// model stays alive.
    /// </summary>
    public class CrtSettingsVM : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// May be null; every speaker action then does nothing, and the stored volume is not
        /// updated either.
        /// </summary>
        private readonly IExpansionBoard expansionBoard;

        private CrtProtocolSettings crtProtocolSettings;
        private CrtSystemSettings crtSystemSettings;
        private WaveformGraphSettings graphSettings;
        #endregion Fields

        #region Constructor
        public CrtSettingsVM(IViewManager viewManager,WaveformGraphSettings graphSettings, CrtProtocolSettings crtProtocolSettings, IEcg ecgDriver,IExpansionBoard expansionBoard) : base(DialogNames.CrtSettings, viewManager)
        {
            this.graphSettings = graphSettings;
            this.crtProtocolSettings = crtProtocolSettings;
            this.EcgDriver = ecgDriver;
            this.expansionBoard = expansionBoard;
            // Loaded once from the settings manager singleton by its key.
            crtSystemSettings = SettingsManager.Instance.GetSettingOnly<CrtSystemSettings>("CrtSystemSettings");

            // Created empty first because FillAvailableLeads only adds and removes items; with no
            // ECG driver it stays empty.
            AvailableLeads = new OptionEnumList<EEcgChannels>("AvailableLeads", new List<EEcgChannels>());
            FillAvailableLeads();

            // Each click steps the volume by 5 percent; SetSpeakerVolume clamps the result, so 98
            // + 5 becomes 100 and 3 - 5 becomes 0.
            DecreaseVolume = new RelayCommand(_ => true, _ =>
            {
                SetSpeakerVolume(this.crtProtocolSettings.SpeakerVolumePerc - 5);
            });
            IncreaseVolume = new RelayCommand(_ => true, _ =>
            {
                SetSpeakerVolume(this.crtProtocolSettings.SpeakerVolumePerc + 5);
            });
            TestSpeaker = new RelayCommand(_ => true, _ =>
            {
                DoTestSpeaker();
            });
        }
        #endregion Constructor

        #region Public properties
        public override bool IsActive
        {
            get => base.IsActive;
            set
            {
                // The base value is set first so the check below sees the new state; on activation
                // the stored volume is re-sent to the board, and the empty name tells bindings
                // that every property changed.
                base.IsActive = value;
                if(base.IsActive)
                {
                    SetSpeakerVolume(crtProtocolSettings.SpeakerVolumePerc);
                    OnPropertyChanged(string.Empty);
                }
            }
        }
        public ICommand DecreaseVolume { get; private set; }
        public ICommand IncreaseVolume { get; private set; }
        public ICommand TestSpeaker { get; private set; }
        /// <summary>
        /// Asked for its connected cable each time the lead list is filled; a null driver leaves
        /// the list untouched.
        /// </summary>
        public IEcg EcgDriver { get; }

        public OptionEnumList<EEcgChannels> AvailableLeads { get; private set; }

        /// <summary>
        /// Reads straight from the protocol settings, but writes go through SetSpeakerVolume, so
        /// values outside 0–100 are clamped and are ignored entirely when there is no expansion
        /// board.
        /// </summary>
        public int SpeakerVolume_perc
        {
            get => crtProtocolSettings.SpeakerVolumePerc;
            set => SetSpeakerVolume(value);
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Replaces both settings objects, rebuilds the lead list against the current cable and
        /// refreshes all bindings; it does not send the volume to the board, which happens on
        /// activation.
        /// </summary>
        public void UpdateSettings(WaveformGraphSettings graphSettings, CrtProtocolSettings crtProtocolSettings)
        {
            this.graphSettings = graphSettings;
            this.crtProtocolSettings = crtProtocolSettings;

            FillAvailableLeads();

            OnPropertyChanged(string.Empty);
        }

        public void Accept()
        {

        }

        public void Cancel()
        {
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Keeps AvailableLeads in step with the cable: each non-composite channel value is added
        /// if its bits overlap the cable's channel mask and removed otherwise, and the Contains
        /// checks prevent duplicates, so repeated calls give the same list.
        /// </summary>
        private void FillAvailableLeads()
        {
            if (EcgDriver == null)
                return;

            var connectedCable = EcgDriver.ConnectedCable;
            // A six-lead cable offers the same leads as a five-lead cable. Unrecognised cables map
            // to None.
            var availableChannels = connectedCable switch
            {
                EEcgCable.ThreeLeads => EEcgChannels.ThreeLeads,
                EEcgCable.FiveLeads => EEcgChannels.FiveLeads,
                EEcgCable.SixLeads => EEcgChannels.FiveLeads,
                EEcgCable.TwelveLeads => EEcgChannels.TwelveLeads,
                EEcgCable.None => EEcgChannels.None,
                _ => EEcgChannels.None,
            };

            foreach (var channel in Enum.GetValues(typeof(EEcgChannels)))
            {
                switch ((EEcgChannels)channel)
                {
                    // Composite masks are never offered as selectable leads.
                    case EEcgChannels.ThreeLeads:
                    case EEcgChannels.FiveLeads:
                    case EEcgChannels.TwelveLeads:
                        continue;
                    default:
                        {
                            // Bitwise test against the cable's mask; the three composite values
                            // were skipped above, so only the other channel values reach this
                            // point.
                            if ((availableChannels & (EEcgChannels)channel) != 0)
                            {
                                if (!AvailableLeads.Items.Contains((EEcgChannels)channel))
                                    AvailableLeads.Items.Add((EEcgChannels)channel);
                            }
                            else
                            {
                                if (AvailableLeads.Items.Contains((EEcgChannels)channel))
                                    AvailableLeads.Items.Remove((EEcgChannels)channel);
                            }
                        }
                        break;
                }
            }

            // Each condition guards the next index, so an empty or null graph or signal list
            // leaves the current selection unchanged.
            if (graphSettings.WaveformGraphs.Count > 0 && graphSettings.WaveformGraphs[0] != null && graphSettings.WaveformGraphs[0].SignalList.Count > 0 && graphSettings.WaveformGraphs[0].SignalList[0] != null)
                AvailableLeads.SelectedItem = SignalIdentifierToChannel(graphSettings.WaveformGraphs[0].SignalList[0].SignalId);

            // Raised even when nothing changed, so the view always re-reads the list after a fill.
            OnPropertyChanged("AvailableLeads");
        }

        /// <summary>
        /// Channels not matched below fall back to EcgII, mirroring SignalIdentifierToChannel.
        /// </summary>
        private ESignalIdentifier ChannelToSignalIdentifier(EEcgChannels channel)
        {
            var returnValue = ESignalIdentifier.EcgII;

            switch (channel)
            {
                case EEcgChannels.I:
                    returnValue = ESignalIdentifier.EcgI;
                    break;
                case EEcgChannels.II:
                    returnValue = ESignalIdentifier.EcgII;
                    break;
                case EEcgChannels.III:
                    returnValue = ESignalIdentifier.EcgIII;
                    break;
                case EEcgChannels.C1:
                    returnValue = ESignalIdentifier.EcgC1;
                    break;
                case EEcgChannels.C2:
                    returnValue = ESignalIdentifier.EcgC2;
                    break;
                case EEcgChannels.C3:
                    returnValue = ESignalIdentifier.EcgC3;
                    break;
                case EEcgChannels.C4:
                    returnValue = ESignalIdentifier.EcgC4;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Signals not matched below fall back to II, so an unmapped signal shows II as
        /// selected.
        /// </summary>
        private EEcgChannels SignalIdentifierToChannel(ESignalIdentifier signal)
        {
            var returnValue = EEcgChannels.II;

            switch (signal)
            {
                case ESignalIdentifier.EcgI:
                    returnValue = EEcgChannels.I;
                    break;
                case ESignalIdentifier.EcgII:
                    returnValue = EEcgChannels.II;
                    break;
                case ESignalIdentifier.EcgIII:
                    returnValue = EEcgChannels.III;
                    break;
                case ESignalIdentifier.EcgC1:
                    returnValue = EEcgChannels.C1;
                    break;
                case ESignalIdentifier.EcgC2:
                    returnValue = EEcgChannels.C2;
                    break;
                case ESignalIdentifier.EcgC3:
                    returnValue = EEcgChannels.C3;
                    break;
                case ESignalIdentifier.EcgC4:
                    returnValue = EEcgChannels.C4;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Order matters: the raw value is stored, clamped in place, then sent, so the board and
        /// the settings end up holding the same value within 0–100.
        /// </summary>
        private void SetSpeakerVolume(int volume_perc)
        {
            if (this.expansionBoard == null)
                return;

            crtProtocolSettings.SpeakerVolumePerc = volume_perc;
            if (crtProtocolSettings.SpeakerVolumePerc < 0)
                crtProtocolSettings.SpeakerVolumePerc = 0;
            else if (crtProtocolSettings.SpeakerVolumePerc > 100)
                crtProtocolSettings.SpeakerVolumePerc = 100;

            expansionBoard.SetSpeakerVolume(crtProtocolSettings.SpeakerVolumePerc);
            OnPropertyChanged(nameof(SpeakerVolume_perc));
        }

        private void DoTestSpeaker()
        {
            if (this.expansionBoard == null)
                return;

            // Plays the General tune at low priority as a test sound on the board's speaker.
            expansionBoard.SoundSpeakerAlert(ESpeakerAlertTune.General, ESpeakerAlertPriority.Low, false);
        }
        #endregion Private methods
    }
}
