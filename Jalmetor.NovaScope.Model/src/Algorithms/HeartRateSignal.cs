using System;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Virtual signal that provides the heart rate AND the source identifier to the GUI.
    /// Keeps the source identifier provided by CalcHeartRate.
    /// </summary>
    public class HeartRateSignal : AlgorithmSignal
    {
        public const ESignalIdentifier HrAlgorithmIdentifier = ESignalIdentifier.Hr;

        private EHeartRateSource source;

        public HeartRateSignal(CalcHeartRate calcModule) : base(calcModule, HrAlgorithmIdentifier)
        {
        }

        public EHeartRateSource CurrentSource
        {
            get { return this.source; }
            internal set
            {
                if (this.source != value)
                {
                    this.source = value;
                    this.OnSourceChanged();
                }
            }
        }

        public ESignalIdentifier CurrentSourceSignalId { get; internal set; }
        public event EventHandler<EventArgs> SourceChanged = ((_, _) => { });

        private void OnSourceChanged()
        {
            this.SourceChanged(this, EventArgs.Empty);
        }
    }
}
