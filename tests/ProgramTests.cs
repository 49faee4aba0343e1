using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace DemoConversionEX.Tests
{
	public class ProgramTests
	{
		// Starts the built program on a terminal in a new folder, as a user does, with the given NAME=value
		// settings, presses ESC once it asks for it, and returns what it printed.
		static string Run(string dir, params string[] settings)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoConversionEX.exe");
			ProcessStartInfo start = new ProcessStartInfo("script", "-qfec \"mono " + exe + "\" /dev/null")
			{
				WorkingDirectory = dir,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			// Mono's console ignores keys when TERM is dumb.
			start.EnvironmentVariables["TERM"] = "xterm";
			start.EnvironmentVariables.Remove("CAMERA_SCENE");
			foreach (string setting in settings)
				start.EnvironmentVariables[setting.Remove(setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);

			StringBuilder output = new StringBuilder();
			ManualResetEvent asked = new ManualResetEvent(false);
			using (Process process = Process.Start(start))
			{
				process.OutputDataReceived += (sender, e) =>
				{
					output.AppendLine(e.Data);
					if (e.Data != null && e.Data.Contains("Press ESC key to exit"))
						asked.Set();
				};
				process.BeginOutputReadLine();
				Assert.True(asked.WaitOne(30000), "The program did not ask for ESC.");
				// Mono's console may take the first ESC as the start of a terminal's reply, so ESC is pressed
				// again until the program ends.
				for (int i = 0; i < 20 && !process.WaitForExit(500); i++)
				{
					process.StandardInput.Write("\x1b");
					process.StandardInput.Flush();
				}
				Assert.True(process.HasExited, "ESC did not end the program.");
				process.WaitForExit();
			}
			return output.ToString();
		}

		static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}

		static void Near(int expected, int actual)
		{
			Assert.InRange(actual, expected - 2, expected + 2);
		}

		[Fact]
		public void ConvertsTheFrameMirrored()
		{
			string dir = NewFolder();
			Color left = Color.FromArgb(200, 40, 40), right = Color.FromArgb(40, 80, 220);
			using (Bitmap scene = new Bitmap(4, 2))
			{
				for (int x = 0; x < 4; x++)
					for (int y = 0; y < 2; y++)
						scene.SetPixel(x, y, x < 2 ? left : right);
				scene.Save(Path.Combine(dir, "scene.bmp"));
			}

			string output = Run(dir, "CAMERA_SCENE=" + Path.Combine(dir, "scene.bmp"), "CAMERA_FLIPPING=1");

			Assert.Contains("Gray8.bmp is valid", output);
			Assert.Contains("rgb24.bmp is valid", output);
			Assert.Contains("rgb32.bmp is valid", output);
			foreach (string file in new[] { "rgb24.bmp", "rgb32.bmp", "gray8.bmp", "gray16.tif" })
				using (Bitmap image = new Bitmap(Path.Combine(dir, file)))
					for (int x = 0; x < 4; x++)
					{
						// The picture is mirrored, so the right colour comes first.
						Color expected = x < 2 ? right : left;
						Color actual = image.GetPixel(x, 1);
						if (file.StartsWith("rgb"))
						{
							Near(expected.R, actual.R);
							Near(expected.G, actual.G);
							Near(expected.B, actual.B);
						}
						else
							Near((int)Math.Round(0.299 * expected.R + 0.587 * expected.G + 0.114 * expected.B), actual.R);
					}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ReportsNoCamera()
		{
			string dir = NewFolder();

			string output = Run(dir);

			Assert.Matches("Error #.*CameraOpen.* method", output);
			Assert.False(File.Exists(Path.Combine(dir, "gray8.bmp")));
			Directory.Delete(dir, true);
		}
	}
}
