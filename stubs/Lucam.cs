// Stand-ins for the camera API's types, which can't be had here.
using System;

namespace Lumenera.USB
{
	public enum LucamProperty
	{
		DEMOSAICING_METHOD,
		CORRECTION_MATRIX,
		DIGITAL_GAIN_RED,
		DIGITAL_GAIN_GREEN,
		DIGITAL_GAIN_BLUE,
		FLIPPING,
		HUE,
		SATURATION
	}

	// The number in each name is the bits a pixel.
	public enum LucamPixelFormat
	{
		PIXELFORMAT8 = 8,
		PIXELFORMAT16 = 16,
		PIXELFORMAT24 = 24,
		PIXELFORMAT32 = 32,
		PIXELFORMAT48 = 48
	}

	// The stand-in conversions have one demosaic and no colour correction, so they take any value of these.
	public enum LucamDemosaicMethod
	{
	}

	public enum LucamCorrectionMatrix
	{
	}

	public class LucamImageFormat
	{
		public int Width;
		public int Height;
		public LucamPixelFormat PixelFormat;
		// The frame's size in pixels, not in bytes.
		public int ImageSize;
	}

	public class LucamConversionParams
	{
		public LucamDemosaicMethod DemosaicMethod;
		public LucamCorrectionMatrix CorrectionMatrix;
		public bool FlipX;
		public bool FlipY;
		// Hue is in degrees.
		public float Hue;
		public float Saturation;
		public float DigitalGainRed;
		public float DigitalGainGreen;
		public float DigitalGainBlue;

		public LucamConversionParams(LucamDemosaicMethod demosaicMethod, LucamCorrectionMatrix correctionMatrix, bool flipX, bool flipY,
			float hue, float saturation, float digitalGainRed, float digitalGainGreen, float digitalGainBlue)
		{
			DemosaicMethod = demosaicMethod;
			CorrectionMatrix = correctionMatrix;
			FlipX = flipX;
			FlipY = flipY;
			Hue = hue;
			Saturation = saturation;
			DigitalGainRed = digitalGainRed;
			DigitalGainGreen = digitalGainGreen;
			DigitalGainBlue = digitalGainBlue;
		}
	}

	public class LucamException : Exception
	{
		public int lucamError;

		public LucamException(int error, string message) : base(message)
		{
			lucamError = error;
		}
	}
}
