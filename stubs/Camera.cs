// Stand-in for the camera, a device that can't be had here. It is attached when the environment variable
// CAMERA_SCENE names a picture, sees that picture through an RGGB colour filter, and reads each setting
// from CAMERA_<PROPERTY>.
using System;
using System.Drawing;
using System.Globalization;

namespace Lumenera.USB.dll
{
	public class Camera
	{
		public readonly Bitmap Scene;
		public LucamPixelFormat PixelFormat = LucamPixelFormat.PIXELFORMAT8;
		public bool Streaming;

		Camera(Bitmap scene)
		{
			Scene = scene;
		}

		// Returns null when no scene is named.
		public static Camera Attached()
		{
			string scene = Environment.GetEnvironmentVariable("CAMERA_SCENE");
			return scene == null ? null : new Camera(new Bitmap(scene));
		}

		public float Property(LucamProperty property)
		{
			string value = Environment.GetEnvironmentVariable("CAMERA_" + property);
			if (value != null)
				return float.Parse(value, CultureInfo.InvariantCulture);

			// The gains and the saturation are 1 unless set, the rest 0.
			bool gain = property == LucamProperty.DIGITAL_GAIN_RED || property == LucamProperty.DIGITAL_GAIN_GREEN ||
				property == LucamProperty.DIGITAL_GAIN_BLUE;
			return gain || property == LucamProperty.SATURATION ? 1 : 0;
		}

		// Writes frame number index of the buffer, one sample a pixel: red, green or blue as the RGGB filter
		// gives. A 16-bit sample is the 8-bit level times 257, so both its little-endian bytes hold that level.
		public void Grab(byte[] buffer, int index)
		{
			int bytes = (int)PixelFormat / 8;
			for (int y = 0; y < Scene.Height; y++)
				for (int x = 0; x < Scene.Width; x++)
				{
					Color c = Scene.GetPixel(x, y);
					int level = y % 2 == 0 ? (x % 2 == 0 ? c.R : c.G) : (x % 2 == 0 ? c.G : c.B);
					int at = ((index * Scene.Height + y) * Scene.Width + x) * bytes;
					for (int i = 0; i < bytes; i++)
						buffer[at + i] = (byte)level;
				}
		}
	}
}
