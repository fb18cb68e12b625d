/*
 * Holds a two-reading arm cuff blood pressure calibration. Four nullable systolic and diastolic
 * setters write into two ArmCuffPressure objects. Each write raises PropertyChanged and recomputes
 * the shared averages through ArmCuffPressure.Average. A session runs StartNew and then either
 * Accept or Cancel; Stop only clears the active flag. StartNew saves the current averages before
 * anything is reset, and Cancel writes those saved values back into both readings through Reset.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model
{
    public class PressureCalibrationResult : INotifyPropertyChanged
    {
        #region Fields 

        private bool _isArmcuffActive;
        private readonly ArmCuffPressure firstMeasurement = new ArmCuffPressure();
        private readonly ArmCuffPressure secondMeasurement = new ArmCuffPressure();
        private double averageDIAInMmHg;
        private double averageSYSInMmHg;
        private double backupDia;
        private double backupSys;

        #endregion


        public PressureCalibrationResult()
        {
        }

        // Copy constructor.
        public PressureCalibrationResult(PressureCalibrationResult original)
        {
            // Copies the two readings into new ArmCuffPressure objects and takes over the averages
            // as they are; the active flag, CalcNow, IsAccepted and the backups keep their
            // defaults.
            firstMeasurement = new ArmCuffPressure(original.firstMeasurement);
            secondMeasurement = new ArmCuffPressure(original.secondMeasurement);
            averageSYSInMmHg = original.averageSYSInMmHg;
            averageDIAInMmHg = original.averageDIAInMmHg;
        }


        #region Events and trigger methods

        /// <summary>
        /// Because of the empty handler the event is never null, so NotifyPropertyChanged can raise
        /// it even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

        #endregion


        public bool IsArmCuffActive
        {
            get => _isArmcuffActive;
            set
            {
                // Logs only on an actual change.
                if (_isArmcuffActive != value)
                {
                    _isArmcuffActive = value;
                    Logger.Info("PressureCalibrationResult: IsArmCuffActive = {0}", value);
                }
            }
        }

        public bool CalcNow { get; set; }

        public bool IsAccepted { get; private set; }

        #region First SYS, DIA measurement

        public double? FirstSYSInMmHg
        {
            // Stored values of zero or below read back as null, so writing null, 0 or -5 through
            // the setter all read as null.
            get => firstMeasurement.SysInMmHg > 0 ? firstMeasurement.SysInMmHg : null;
            set
            {
                // Null is stored as 0. The average is recomputed after the change notification.
                firstMeasurement.SysInMmHg = value.GetValueOrDefault();
                NotifyPropertyChanged(nameof(FirstSYSInMmHg));
                UpdateAverage();
            }
        }


        public double? FirstDIAInMmHg
        {
            get => firstMeasurement.DiaInMmHg > 0 ? firstMeasurement.DiaInMmHg : null;
            set
            {
                firstMeasurement.DiaInMmHg = value.GetValueOrDefault();
                NotifyPropertyChanged(nameof(FirstDIAInMmHg));
                UpdateAverage();
            }
        }

        #endregion

        #region Second SYS, DIA measurement

        public double? SecondSYSInMmHg
        {
            get => secondMeasurement.SysInMmHg > 0 ? secondMeasurement.SysInMmHg : null;
            set
            {
                secondMeasurement.SysInMmHg = value.GetValueOrDefault();
                NotifyPropertyChanged(nameof(SecondSYSInMmHg));
                UpdateAverage();
            }
        }


        public double? SecondDIAInMmHg
        {
            get => secondMeasurement.DiaInMmHg > 0 ? secondMeasurement.DiaInMmHg : null;
            set
            {
                secondMeasurement.DiaInMmHg = value.GetValueOrDefault();
                NotifyPropertyChanged(nameof(SecondDIAInMmHg));
                UpdateAverage();
            }
        }

        #endregion


        public double AverageSYSInMmHg
        {
            get => averageSYSInMmHg;
            private set
            {
                averageSYSInMmHg = value;
                NotifyPropertyChanged(nameof(AverageSYSInMmHg));
            }
        }


        public double AverageDIAInMmHg
        {
            get => averageDIAInMmHg;
            private set
            {
                averageDIAInMmHg = value;
                NotifyPropertyChanged(nameof(AverageDIAInMmHg));
            }
        }


        public void StartNew(bool reset)
        {
            //  Backup values
            backupSys = AverageSYSInMmHg;
            backupDia = AverageDIAInMmHg;

            // With reset, the readings and averages go to zero, which the getters show as null.
            // Without reset, the readings stay and the cuff is only marked active.
            if (reset)
            {
                Reset(0, 0);
            }
            else
            {
                IsArmCuffActive = true;
            }
            CalcNow = false;
        }

        public void Stop()
        {
            IsArmCuffActive = false;
        }

        public void Accept()
        {
            IsArmCuffActive = false;
            // CalcNow becomes true only here; StartNew and Reset clear it.
            CalcNow = true;
            IsAccepted = true;
        }


        public void Cancel()
        {
            // Both readings are set to the averages saved by the last StartNew. Before any
            // StartNew these are 0, so all four readings then read as null.
            Reset(backupSys, backupDia);
        }


        public void Reset(double sys, double dia)
        {
            CalcNow = false;
            IsArmCuffActive = false;
            // Each setter recomputes and announces the averages, so listeners see intermediate
            // averages while only some readings hold the new values.
            FirstSYSInMmHg = sys;
            FirstDIAInMmHg = dia;
            SecondSYSInMmHg = sys;
            SecondDIAInMmHg = dia;
            UpdateAverage();
        }


        private void UpdateAverage()
        {
            // Both readings are passed, including unset ones stored as 0; how they are combined is
            // left to ArmCuffPressure.Average.
            var average = ArmCuffPressure.Average(new[] { firstMeasurement, secondMeasurement });
            AverageSYSInMmHg = average.SysInMmHg;
            AverageDIAInMmHg = average.DiaInMmHg;
        }


        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
