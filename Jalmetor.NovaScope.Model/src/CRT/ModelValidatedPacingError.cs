/*
 * Immutable pair of a timestamp and an error number, both set at construction without checks or
 * further behavior.
 */
namespace Jalmetor.NovaScope.Model.CRT
{
    public class ModelValidatedPacingError
    {
        #region Properties

        public double TimeStamp { get; }

        public int ErrorNr { get; }

        #endregion Properties

        #region Constructors

        public ModelValidatedPacingError(double timeStamp, int errorNr)
        {
            TimeStamp = timeStamp;
            ErrorNr = errorNr;
        }

        #endregion Constructors
    }
}
