// Stand-in for the camera API's size type, which can't be had here.
namespace Lumenera.Geometry
{
	public struct Size
	{
		public int Width;
		public int Height;

		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}
}
