/*
 * Wraps a ModelFlowAPI.SVentilation struct and exposes its single ventilator status as a double
 * property. The property defaults to 0.0 and is copied to and from the stored struct.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
    internal class Ventilation
    {
        private ModelFlowAPI.SVentilation VentilationStruct;
        public Ventilation()
        {
            Ventilation_ = 0.0;
        }

        internal Ventilation(ModelFlowAPI.SVentilation Ventilation)
          : this()
        {
            FromStruct(Ventilation);
        }

        /// <summary>
        /// Status of the ventilator
        /// 0: Ventilator off
        /// 1: Ventilator on
        /// </summary>
        public double Ventilation_ { get; set; }

        #region Internal conversion methods

        internal void FromStruct(ModelFlowAPI.SVentilation Ventilation)
        {
            VentilationStruct = Ventilation;

            // The value is taken as given; nothing limits it to the documented 0 or 1.
            Ventilation_ = VentilationStruct.Ventilation;
        }

        internal ModelFlowAPI.SVentilation ToStruct()
        {
            VentilationStruct.Ventilation = Ventilation_;

            return VentilationStruct;
        }

        #endregion
    }
}
