/*
 * Returns the sample standard deviation, dividing by n − 1, around a caller-supplied average.
 */
using System;
using System.Linq;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    public static class CalcSd
    {
        internal static double Calculate(double[] values, double average)
        {
            return Math.Sqrt(values.Sum(value => Math.Pow((value - average), 2)) / (values.Length - 1));
        }
    }
}
