using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsUtility
{
    /// <summary>Colouring of the areas of a floor plan (the room or partition picked on it).</summary>
    public static class Images
    {
        /// <summary>
        /// A copy of bmp with the area that holds point (the pixels of the colour of point that touch
        /// it side by side, up to a different colour such as a wall) painted in color.
        /// </summary>
        public static Bitmap ColoraArea(Bitmap bmp, Point point, Color color)
        {
            var pixels = new int[bmp.Width * bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    pixels[y * bmp.Width + x] = bmp.GetPixel(x, y).ToArgb();
            var result = new Bitmap(bmp);
            foreach (var i in RiempiArea(pixels, bmp.Width, point.X, point.Y, color.ToArgb()))
                result.SetPixel(i % bmp.Width, i / bmp.Width, color);
            return result;
        }

        /// <summary>
        /// Fills with color, in pixels (ARGB, row by row, width pixels a row), the area of the colour
        /// of pixel (x, y) joined to it side by side; returns the indexes of the pixels painted.
        /// </summary>
        public static List<int> RiempiArea(int[] pixels, int width, int x, int y, int color)
        {
            var dipinti = new List<int>();
            int height = pixels.Length / width;
            int origine = pixels[y * width + x];
            if (origine == color)
                return dipinti;
            var daVisitare = new Stack<int>();
            daVisitare.Push(y * width + x);
            while (daVisitare.Count > 0)
            {
                int i = daVisitare.Pop();
                if (pixels[i] != origine)
                    continue;
                pixels[i] = color;
                dipinti.Add(i);
                int px = i % width, py = i / width;
                if (px > 0) daVisitare.Push(i - 1);
                if (px < width - 1) daVisitare.Push(i + 1);
                if (py > 0) daVisitare.Push(i - width);
                if (py < height - 1) daVisitare.Push(i + width);
            }
            return dipinti;
        }
    }
}
