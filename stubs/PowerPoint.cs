// Stand-in for Microsoft PowerPoint's interop assemblies: PowerPoint is a host program that can't be had here.
// Only the members that solbeNo calls. It opens a .pptx (a zip: ppt/slides/slide1.xml, slide2.xml…)
// and exports each slide as an image of its text.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Stubs;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public Presentations Presentations { get; } = new Presentations();

        public void Quit()
        {
        }
    }

    public class Presentations
    {
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            return new Presentation(FileName);
        }
    }

    public class Presentation
    {
        static readonly XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";

        /// <summary>
        /// A plain list indexed from 0, unlike PowerPoint's Slides collection, which counts from 1.
        /// </summary>
        public List<Slide> Slides { get; } = new List<Slide>();

        internal Presentation(string fileName)
        {
            using (ZipArchive zip = ZipFile.OpenRead(fileName))
            {
                ZipArchiveEntry entry;
                for (int number = 1; (entry = zip.GetEntry("ppt/slides/slide" + number + ".xml")) != null; number++)
                {
                    XDocument slide = XDocument.Load(entry.Open());
                    Slides.Add(new Slide(slide.Descendants(a + "p")
                        .Select(paragraph => string.Concat(paragraph.Descendants(a + "t").Select(text => text.Value)))));
                }
            }
        }

        public void Close()
        {
        }
    }

    public class Slide
    {
        readonly List<string> lines;

        internal Slide(IEnumerable<string> lines)
        {
            this.lines = lines.ToList();
        }

        /// <summary>
        /// FilterName is ignored and JPEG is always written, unlike PowerPoint, which picks the
        /// format from it.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            using (Bitmap image = OfficeFile.DrawText(lines, ScaleWidth, ScaleHeight))
            {
                image.Save(FileName, ImageFormat.Jpeg);
            }
        }
    }
}
