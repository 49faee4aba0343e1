using System;
using Lumenera.USB.dll;
using Lumenera.USB;
using Lumenera.Geometry;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace DemoConversionEX
{
	class Program
	{
		static void Main(string[] args)
		{
			IntPtr hCamera = IntPtr.Zero;
			try
			{
				hCamera = api.CameraOpen(1);

				//== CONVERSION SETTINGS =======================================
				//
				// Many of the parameters stay constant for every frame processed during an acquisition so they only
				// need to be created once. The pixel format conversion routines reuse these parameters every time 
				// a frame is processed.

				LucamConversionParams convParams = new LucamConversionParams(
					(LucamDemosaicMethod)api.GetProperty(hCamera, LucamProperty.DEMOSAICING_METHOD),
					(LucamCorrectionMatrix)api.GetProperty(hCamera, LucamProperty.CORRECTION_MATRIX),
					false,
					false,
					0.0f,
					0.0f,
					0.0f,
					0.0f,
					0.0f);

				// Add digital gains per channel.
				convParams.DigitalGainBlue = api.GetProperty(hCamera, LucamProperty.DIGITAL_GAIN_BLUE);
				convParams.DigitalGainGreen = api.GetProperty(hCamera, LucamProperty.DIGITAL_GAIN_GREEN);
				convParams.DigitalGainRed = api.GetProperty(hCamera, LucamProperty.DIGITAL_GAIN_RED);

				// Flip X or Flip Y?
				float flip = api.GetProperty(hCamera, LucamProperty.FLIPPING);
				// FLIPPING comes back as a float, so it is cast to an integer before testing its
				// bits: bit 0 turns on FlipX and bit 1 turns on FlipY, and both can be set at
				// once.
				if (((ulong)flip & 1) != 0)
					convParams.FlipX = true;

				if (((ulong)flip & 2) != 0)
					convParams.FlipY = true;

				convParams.Hue = api.GetProperty(hCamera, LucamProperty.HUE);

				convParams.Saturation = api.GetProperty(hCamera, LucamProperty.SATURATION);

				// == ACQUIRE A VIDEO FRAME ==============================================================

				// NOTE! You can stick with the default pixel format if you wish. The frame's pixel format gets picked up 
				// automatically and the conversion functions do the right thing, at the cost of slightly more overhead.
				api.SetPixelFormat(hCamera, LucamPixelFormat.PIXELFORMAT16);

				// The image format is read after the pixel format is set, so ImageSize and the
				// bytes per pixel used for the buffers match PIXELFORMAT16.
				LucamImageFormat imgFormat = api.GetImageFormat(hCamera);

				// Frame buffers
				byte[] rawFrameBuffer = new byte[imgFormat.ImageSize * api.GetPixelFormatBytesPerPixel(hCamera)];
				// Sized at four times the raw frame so one buffer can hold every conversion below;
				// with 16-bit raw data that is room for 8 bytes per pixel, which covers the 6
				// bytes of RGB48.
				byte[] convertedFrameBuffer = new byte[rawFrameBuffer.Length * 4];

				// Start video streaming
				api.StreamVideoStart(hCamera);

				// MUST allow a short delay after starting video stream before taking the very first video frame!
				Thread.Sleep(500);

				// Capture a single frame.
				api.TakeVideo(hCamera, 1, rawFrameBuffer);

				// Turn video streaming back OFF to got back into preview display mode.
				api.StreamVideoStop(hCamera);

				// == GRAY8 BITMAP EXAMPLE =======================================================================
				
				Lumenera.Geometry.Size imgSize = new Lumenera.Geometry.Size(imgFormat.Width, imgFormat.Height);

				// PIXELFORMAT 8
				api.ConvertFrameToGreyscale8Ex(hCamera, convertedFrameBuffer, rawFrameBuffer, imgFormat, convParams);

				// You can save the converted frame to a bitmap using the LucamSaveImageEx() function.
				api.SaveImageEx(hCamera, imgSize, LucamPixelFormat.PIXELFORMAT8, convertedFrameBuffer, "gray8.bmp");

				// Load the bitmap back into this program to validate its format and that it's not an empty file...
				// Each loaded image is disposed, and its file let go, when its block ends.
				using Image gray8img = Image.FromFile("gray8.bmp");
				// Each saved file is checked the same way: a non-empty size, the expected
				// container format, the frame's width and height, and the expected System.Drawing
				// pixel format. The first failed check throws, and the later files are not made.
				if (gray8img.Size.IsEmpty)
					throw new Exception("gray8.bmp is empty.");

				if (!ImageFormat.Bmp.Equals(gray8img.RawFormat))
					throw new Exception("gray8.bmp invalid image format.");

				// Width and height are compared with imgSize one at a time, since it is a
				// Lumenera.Geometry.Size and not a System.Drawing.Size.
				if (gray8img.Size.Width != imgSize.Width ||
					gray8img.Size.Height != imgSize.Height)
					throw new Exception("gray8.bmp dimension don't match");

				if (gray8img.PixelFormat != PixelFormat.Format8bppIndexed)
					throw new Exception("gray8.bmp invalid pixel format");

				Console.WriteLine("Gray8.bmp is valid");

				// == RGB24 BITMAP EXAMPLE =======================================================================
				
				// PIXELFORMAT 24
				api.ConvertFrameToRgb24Ex(hCamera, convertedFrameBuffer, rawFrameBuffer, imgFormat, convParams);
				// The buffer is reused, so each save must follow its own conversion before the
				// next conversion overwrites it.
				api.SaveImageEx(hCamera, imgSize, LucamPixelFormat.PIXELFORMAT24, convertedFrameBuffer, "rgb24.bmp");

				using Image rgb24img = Image.FromFile("rgb24.bmp");
				if (rgb24img.Size.IsEmpty)
					throw new Exception("rgb24.bmp is empty.");

				if (!ImageFormat.Bmp.Equals(rgb24img.RawFormat))
					throw new Exception("rgb24.bmp invalid image format.");

				if (rgb24img.Size.Width != imgSize.Width ||
					rgb24img.Size.Height != imgSize.Height)
					throw new Exception("rgb24.bmp dimension don't match");

				if (rgb24img.PixelFormat != PixelFormat.Format24bppRgb)
					throw new Exception("rgb24.bmp invalid pixel format");

				Console.WriteLine("rgb24.bmp is valid");

				// == RGB32 BITMAP EXAMPLE =======================================================================

				// PIXELFORMAT 32
				api.ConvertFrameToRgb32Ex(hCamera, convertedFrameBuffer, rawFrameBuffer, imgFormat, convParams);
				api.SaveImageEx(hCamera, imgSize, LucamPixelFormat.PIXELFORMAT32, convertedFrameBuffer, "rgb32.bmp");

				using Image rgb32img = Image.FromFile("rgb32.bmp");
				if (rgb32img.Size.IsEmpty)
					throw new Exception("rgb32.bmp is empty.");

				if (!ImageFormat.Bmp.Equals(rgb32img.RawFormat))
					throw new Exception("rgb32.bmp invalid image format.");

				if (rgb32img.Size.Width != imgSize.Width ||
					rgb32img.Size.Height != imgSize.Height)
					throw new Exception("rgb32.bmp dimension don't match");

				if (rgb32img.PixelFormat != PixelFormat.Format32bppRgb)
					throw new Exception("rgb32.bmp invalid pixel format");

				Console.WriteLine("rgb32.bmp is valid");

				// For 16bit cameras

				if (imgFormat.PixelFormat == LucamPixelFormat.PIXELFORMAT16)
				{
					// == GRAY16 BITMAP EXAMPLE =======================================================================

					// Makes a 16bit tiff file.

					// PIXELFORMAT 16
					api.ConvertFrameToGreyscale16Ex(hCamera, convertedFrameBuffer, rawFrameBuffer, imgFormat, convParams);

					// Save a Tiff file
					api.SaveImageEx(hCamera, imgSize, LucamPixelFormat.PIXELFORMAT16, convertedFrameBuffer, "gray16.tif");

					using Image gray16img = Image.FromFile("gray16.tif");

					if (gray16img.Size.IsEmpty)
						throw new Exception("gray16.tif is empty.");

					if (!ImageFormat.Tiff.Equals(gray16img.RawFormat))
						throw new Exception("gray16.tif invalid image format.");

					if (gray16img.Size.Width != imgSize.Width ||
						gray16img.Size.Height != imgSize.Height)
						throw new Exception("gray16.tif dimension don't match");

					// The saved 16-bit grey TIFF is expected to load through System.Drawing as
					// 32bpp ARGB, so that is the format this check accepts.
					if (gray16img.PixelFormat != PixelFormat.Format32bppArgb)
						throw new Exception("gray16.tif invalid pixel format");

					Console.WriteLine("Gray16.tif is valid");

					// == RGB48 BITMAP EXAMPLE =======================================================================

					// PIXELFORMAT 48
					api.ConvertFrameToRgb48Ex(hCamera, convertedFrameBuffer, rawFrameBuffer, imgFormat, convParams);
					api.SaveImageEx(hCamera, imgSize, LucamPixelFormat.PIXELFORMAT48, convertedFrameBuffer, "rgb48.tif");

					using Image rgb48img = Image.FromFile("rgb48.tif");

					if (rgb48img.Size.IsEmpty)
						throw new Exception("rgb48.tif is empty.");

					if (!ImageFormat.Tiff.Equals(rgb48img.RawFormat))
						throw new Exception("rgb48.tif invalid image format.");

					if (rgb48img.Size.Width != imgSize.Width ||
						rgb48img.Size.Height != imgSize.Height)
						throw new Exception("rgb48.tif dimension don't match");

					// RGB48 is the one 16-bit output checked against a 48bpp System.Drawing pixel
					// format.
					if (rgb48img.PixelFormat != PixelFormat.Format48bppRgb)
						throw new Exception("rgb48.tif invalid pixel format");

					Console.WriteLine("rgb48.tif is valid");
				}

				// Close the camera.
				api.CameraClose(hCamera);
				hCamera = IntPtr.Zero;

				// This line is reached only when every conversion and every file check has passed.
				Console.WriteLine("Operations complete");
			}
			catch (LucamException ex)
			{
				// LucamException is caught first so its camera error number is printed; every
				// other failure, including the file checks, goes to the general handler.
				Console.WriteLine("\n\nError #{0}: {1} while trying to call {2} method", ex.lucamError, ex.Message, ex.TargetSite);
			}
			catch (Exception ex)
			{
				Console.WriteLine("\n\nError: {0} when calling {1} method.", ex.Message, ex.TargetSite);
			}
			finally
			{
				// A failed step leaves the camera open, so it is closed here.
				if (hCamera != IntPtr.Zero)
					api.CameraClose(hCamera);

				Console.WriteLine("Press ESC key to exit");
				// A default ConsoleKeyInfo has no Escape key, so the loop always runs at least
				// once, polling KeyAvailable until ESC is pressed.
				ConsoleKeyInfo key = new ConsoleKeyInfo();
				do
				{
					if (Console.KeyAvailable)
						key = Console.ReadKey(true);
				} while (key.Key != ConsoleKey.Escape);
			}
		}
	}
}
