using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Jalmetor.NovaScope.Model.CRT
{
    /// <summary>
    /// Least-squares polynomial fit of the given order. Any cached fit is invalidated whenever
    /// points change.
    /// </summary>
    public class CurveFit
    {
        #region Properties

        public bool HasValidCurve { get; private set; }

        public ReadOnlyCollection<double> XSourceValues { get { return new ReadOnlyCollection<double>(xSourceValues); } }
        public ReadOnlyCollection<double> YSourceValues { get { return new ReadOnlyCollection<double>(ySourceValues); } }
        public ReadOnlyCollection<double> Coefficients { get { return new ReadOnlyCollection<double>(coefficients); } }

        #endregion Properties

        #region Constructors

        public CurveFit(int order)
        {
            // Orders below 1 are raised to 1, so the fit is at least a line.
            this.order = order < 1 ? 1 : order;
            ClearSourcePoints();
        }

        #endregion Constructors

        #region Public Methods

        public void ClearSourcePoints()
        {
            xSourceValues = new List<double>();
            ySourceValues = new List<double>();

            // Coefficients reset to zeros of length order+1. Coefficients stays indexable before
            // any fit.
            coefficients = new double[order + 1];
            HasValidCurve = false;
        }

        public void AddSourcePoint(double x, double y)
        {
            xSourceValues.Add(x);
            ySourceValues.Add(y);
            HasValidCurve = false;
        }

        /// <summary>
        /// Calculates a curve data point for a given x.
        /// </summary>
        /// <param name="x"> x-value on incoming curve </param>
        /// <returns> y-value as output of curve for this x </returns>
        public double CalcPoint(double x)
        {
            // no curve data yet
            if (!HasValidCurve && !FitCurve())
            {
                // With too few points, every x maps to 0.0.
                return 0.0;
            }

            // calculate and return the output of the current curve fit equation for this x value
            double y = coefficients[0];
            double power = x;
            for (int i = 1; i <= order; ++i)
            {
                y += coefficients[i] * power;
                power *= x;
            }

            return y;
        }

        /// <summary>
        /// Calculates the case level curve adjust coefficients in the Matrix coefficients.
        /// </summary>
        /// <returns> true if successful. </returns>
        public bool FitCurve()
        {
            int coefficientCount = order + 1;

            // A degree-n fit needs at least n+1 points. With exactly 2 points and order 2, the fit
            // fails.
            if (xSourceValues.Count <= order)
            {
                // we need more points than the order
                return false;
            }

            var xData = xSourceValues.ToArray();
            var yData = ySourceValues.ToArray();

            var matrixX = new DenseMatrix(xData.Length, coefficientCount);
            for (int row = 0; row < matrixX.RowCount; ++row)
            {
                for (int col = 0; col <= order; ++col)
                {
                    // Column col holds x^col, so the coefficients come out constant-first: c, b, a
                    // for order 2.
                    matrixX[row, col] = Math.Pow(xData[row], col);
                }
            }

            // matrix Y:    a column vector (nr rows = nr of arguments,  single column)
            var matrixY = new DenseVector(yData).ToColumnMatrix();

            // ------ adapted from Math.NET example:
            // https://numerics.mathdotnet.com/regression
            // solve A * x = b by using the QR decomposition of A  (A = Q * R)  with
            // A:     input arguments, one column per power of the argument
            // b:     resulting target value column matrix
            // x:     unknown matrix of coefficients

            // R:  upper triangular matrix of the QR decomposition
            var matrixR = matrixX.QR().R.SubMatrix(0, order + 1, 0, order + 1);

            // T = X * R^(-1)
            var matrixT = matrixX.Multiply(matrixR.Inverse());

            // now calculate the least-squares answer =  R^(-1) * T' Y
            var coefficientsMatrix = matrixR.Inverse().Multiply(matrixT.TransposeThisAndMultiply(matrixY));

            // we need only the first column, convert to ..
            coefficients = coefficientsMatrix.Column(0).ToArray();
            // Points with identical x make R singular. The inverse is then not checked here.
            HasValidCurve = true;
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        private readonly int order;
        private double[] coefficients = Array.Empty<double>(); // polynomial coefficients for curve fit

        private List<double> xSourceValues = new List<double>();
        private List<double> ySourceValues = new List<double>();

        #endregion Private Methods
    }
}
