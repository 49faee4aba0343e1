// Stand-in for the camera API, which can't be had here. It drives the stand-in camera, does the conversions
// for real, and saves BMPs through System.Drawing and TIFFs through LibTiff.NET.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Lumenera.USB.dll;

namespace Lumenera.USB
{
	public static class api
	{
		// Errors are thrown in the api method itself, so that the exception names it.
		public static IntPtr CameraOpen(int index)
		{
			Camera camera = index == 1 ? Camera.Attached() : null;
			if (camera == null)
				throw new LucamException(1, "No camera is attached at index " + index);
			return GCHandle.ToIntPtr(GCHandle.Alloc(camera));
		}

		public static void CameraClose(IntPtr hCamera)
		{
			GCHandle handle = GCHandle.FromIntPtr(hCamera);
			((Camera)handle.Target).Scene.Dispose();
			handle.Free();
		}

		static Camera Get(IntPtr hCamera)
		{
			return (Camera)GCHandle.FromIntPtr(hCamera).Target;
		}

		public static float GetProperty(IntPtr hCamera, LucamProperty property)
		{
			return Get(hCamera).Property(property);
		}

		public static void SetPixelFormat(IntPtr hCamera, LucamPixelFormat format)
		{
			if (format != LucamPixelFormat.PIXELFORMAT8 && format != LucamPixelFormat.PIXELFORMAT16)
				throw new LucamException(2, "The camera does not stream " + format);
			Get(hCamera).PixelFormat = format;
		}

		public static LucamImageFormat GetImageFormat(IntPtr hCamera)
		{
			Camera camera = Get(hCamera);
			return new LucamImageFormat
			{
				Width = camera.Scene.Width,
				Height = camera.Scene.Height,
				PixelFormat = camera.PixelFormat,
				ImageSize = camera.Scene.Width * camera.Scene.Height
			};
		}

		public static int GetPixelFormatBytesPerPixel(IntPtr hCamera)
		{
			return (int)Get(hCamera).PixelFormat / 8;
		}

		public static void StreamVideoStart(IntPtr hCamera)
		{
			Get(hCamera).Streaming = true;
		}

		public static void StreamVideoStop(IntPtr hCamera)
		{
			Get(hCamera).Streaming = false;
		}

		public static void TakeVideo(IntPtr hCamera, int frames, byte[] buffer)
		{
			Camera camera = Get(hCamera);
			if (!camera.Streaming)
				throw new LucamException(3, "The video stream is stopped");
			for (int i = 0; i < frames; i++)
				camera.Grab(buffer, i);
		}

		public static void ConvertFrameToGreyscale8Ex(IntPtr hCamera, byte[] dest, byte[] src, LucamImageFormat format, LucamConversionParams convParams)
		{
			Convert(src, format, convParams, (i, r, g, b) => Put(dest, i, 1, Luma(r, g, b)));
		}

		public static void ConvertFrameToRgb24Ex(IntPtr hCamera, byte[] dest, byte[] src, LucamImageFormat format, LucamConversionParams convParams)
		{
			Convert(src, format, convParams, (i, r, g, b) => Put(dest, i * 3, 1, b, g, r));
		}

		// The fourth byte of each pixel is left as it is.
		public static void ConvertFrameToRgb32Ex(IntPtr hCamera, byte[] dest, byte[] src, LucamImageFormat format, LucamConversionParams convParams)
		{
			Convert(src, format, convParams, (i, r, g, b) => Put(dest, i * 4, 1, b, g, r));
		}

		public static void ConvertFrameToGreyscale16Ex(IntPtr hCamera, byte[] dest, byte[] src, LucamImageFormat format, LucamConversionParams convParams)
		{
			Convert(src, format, convParams, (i, r, g, b) => Put(dest, i * 2, 2, Luma(r, g, b)));
		}

		public static void ConvertFrameToRgb48Ex(IntPtr hCamera, byte[] dest, byte[] src, LucamImageFormat format, LucamConversionParams convParams)
		{
			Convert(src, format, convParams, (i, r, g, b) => Put(dest, i * 6, 2, b, g, r));
		}

		// Demosaics the RGGB frame, each pixel taking the samples of its own 2 x 2 cell, applies the gains, hue,
		// saturation and flips, and hands on each output pixel's index with its red, green and blue as 16-bit levels.
		static void Convert(byte[] raw, LucamImageFormat format, LucamConversionParams p, Action<int, double, double, double> put)
		{
			int w = format.Width, h = format.Height, bytes = (int)format.PixelFormat / 8;
			double angle = p.Hue * Math.PI / 180;
			double cos = Math.Cos(angle) * p.Saturation, sin = Math.Sin(angle) * p.Saturation / Math.Sqrt(3);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int cx = Math.Min((p.FlipX ? w - 1 - x : x) & ~1, w - 2);
					int cy = Math.Min((p.FlipY ? h - 1 - y : y) & ~1, h - 2);
					int cell = cy * w + cx;
					double r = Sample(raw, bytes, cell) * p.DigitalGainRed;
					double g = (Sample(raw, bytes, cell + 1) + Sample(raw, bytes, cell + w)) / 2 * p.DigitalGainGreen;
					double b = Sample(raw, bytes, cell + w + 1) * p.DigitalGainBlue;

					// Hue turns the colour around the grey axis, and saturation scales its distance from grey.
					double m = (r + g + b) / 3, dr = r - m, dg = g - m, db = b - m;
					put(y * w + x, m + cos * dr + sin * (db - dg), m + cos * dg + sin * (dr - db), m + cos * db + sin * (dg - dr));
				}
		}

		// Reads a sample as a 16-bit level; an 8-bit one times 257 fills that range.
		static double Sample(byte[] raw, int bytes, int pixel)
		{
			return bytes == 2 ? raw[pixel * 2] | raw[pixel * 2 + 1] << 8 : raw[pixel] * 257;
		}

		static double Luma(double r, double g, double b)
		{
			return 0.299 * r + 0.587 * g + 0.114 * b;
		}

		// Writes 16-bit levels from index at, clamped, as 8-bit samples or 16-bit little-endian ones.
		static void Put(byte[] dest, int at, int bytes, params double[] levels)
		{
			foreach (double level in levels)
			{
				int v = (int)Math.Round(Math.Max(0, Math.Min(65535, level)) / (bytes == 1 ? 257 : 1));
				dest[at++] = (byte)v;
				if (bytes == 2)
					dest[at++] = (byte)(v >> 8);
			}
		}

		// The data is in the layout the conversions write: 8, 24 and 32 bits are saved as BMPs, 16 and 48 bits
		// as TIFFs of 16-bit samples.
		public static void SaveImageEx(IntPtr hCamera, Lumenera.Geometry.Size size, LucamPixelFormat format, byte[] data, string path)
		{
			int rowBytes = size.Width * (int)format / 8;
			if (format == LucamPixelFormat.PIXELFORMAT16 || format == LucamPixelFormat.PIXELFORMAT48)
			{
				int samples = (int)format / 16;
				using (Tiff tiff = Tiff.Open(path, "w"))
				{
					tiff.SetField(TiffTag.IMAGEWIDTH, size.Width);
					tiff.SetField(TiffTag.IMAGELENGTH, size.Height);
					tiff.SetField(TiffTag.SAMPLESPERPIXEL, samples);
					tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
					tiff.SetField(TiffTag.PHOTOMETRIC, samples == 1 ? Photometric.MINISBLACK : Photometric.RGB);
					tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
					tiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
					tiff.SetField(TiffTag.ROWSPERSTRIP, size.Height);
					byte[] row = new byte[rowBytes];
					for (int y = 0; y < size.Height; y++)
					{
						Array.Copy(data, y * rowBytes, row, 0, rowBytes);

						// TIFF puts red first, where the data puts blue first.
						for (int i = 0; samples == 3 && i < rowBytes; i += 6)
							for (int j = i; j < i + 2; j++)
							{
								byte blue = row[j];
								row[j] = row[j + 4];
								row[j + 4] = blue;
							}
						tiff.WriteScanline(row, y);
					}
				}
				return;
			}

			PixelFormat pixelFormat = format == LucamPixelFormat.PIXELFORMAT8 ? PixelFormat.Format8bppIndexed :
				format == LucamPixelFormat.PIXELFORMAT24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
			using (Bitmap bitmap = new Bitmap(size.Width, size.Height, pixelFormat))
			{
				if (format == LucamPixelFormat.PIXELFORMAT8)
				{
					ColorPalette palette = bitmap.Palette;
					for (int i = 0; i < 256; i++)
						palette.Entries[i] = Color.FromArgb(i, i, i);
					bitmap.Palette = palette;
				}
				BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, pixelFormat);
				for (int y = 0; y < size.Height; y++)
					Marshal.Copy(data, y * rowBytes, bits.Scan0 + y * bits.Stride, rowBytes);
				bitmap.UnlockBits(bits);
				bitmap.Save(path, ImageFormat.Bmp);
			}
		}
	}
}
