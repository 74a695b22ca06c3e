using System.Drawing;

namespace DravoNia.Utility.Interfaces
{
	/// <summary>
	/// A position in x, y, z and time, and the sample (pixel, plane, frame) it falls in, either in
	/// sample units or after dividing by a resolution.
	/// </summary>
	public interface IFourCoord
	{
		double X { get; }
		double Y { get; }
		double Z { get; }
		double T { get; }
		Point GetXYSample();
		Point GetXYSample(double xres, double yres);
		int GetXSample();
		int GetXSample(double res);
		int GetYSample();
		int GetYSample(double res);
		int GetZSample();
		int GetZSample(double res);
		int GetTSample();
		int GetTSample(double res);
	}
}
