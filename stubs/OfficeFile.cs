// Stand-in helper shared by the Word and PowerPoint stand-ins: draws the text of a page
// or a slide, a line for each paragraph, black on white with System.Drawing.
using System.Collections.Generic;
using System.Drawing;

namespace Stubs
{
    internal static class OfficeFile
    {
        public static Bitmap DrawText(IEnumerable<string> lines, int width, int height)
        {
            Bitmap image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, height / 40f, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                float margin = width / 12f;
                RectangleF area = new RectangleF(margin, margin, width - 2 * margin, height - 2 * margin);
                // Only plain text is drawn; formatting, pictures and layout are dropped.
                g.DrawString(string.Join("\n", lines), font, Brushes.Black, area);
            }
            return image;
        }
    }
}
