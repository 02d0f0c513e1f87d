using System;

public static class MathExtensions
{
	/// <summary>
	/// The normal distribution with mean and standardDeviation at x, as the spreadsheet function
	/// NORMDIST: the cumulative probability, or with cumulative false the density.
	/// </summary>
	public static float NORMDIST(float x, float mean, float standardDeviation, bool cumulative)
	{
		double z = (x - mean) / standardDeviation;
		if(cumulative)
		{
			return (float)(0.5 * (1.0 + Erf(z / Math.Sqrt(2.0))));
		}
		return (float)(Math.Exp(-0.5 * z * z) / (standardDeviation * Math.Sqrt(2.0 * Math.PI)));
	}

	// The error function, to about 1e-7 (Abramowitz and Stegun 7.1.26).
	private static double Erf(double x)
	{
		double sign = x < 0.0 ? -1.0 : 1.0;
		x = Math.Abs(x);
		double t = 1.0 / (1.0 + 0.3275911 * x);
		double y = 1.0 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
		return sign * y;
	}
}
