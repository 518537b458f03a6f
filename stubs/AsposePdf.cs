// Replacement for Aspose.PDF, which is paid and can't be had here: only the members that solbeNo calls.
// Its licence check always refuses, so no job gets past it. Behind it: a document that counts the pages
// of a PDF file, a save that writes the added pages' images as a real PDF, and a JPEG device that stands
// in for a renderer (it writes a white page of its size).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            // Every call throws here, whatever the name, unlike Aspose.PDF, which accepts a valid
            // licence file and throws only when the file is missing or invalid.
            throw new InvalidOperationException("The licence " + licenseName + " was refused: no Aspose licence is accepted here.");
        }
    }

    public class Document
    {
        public PageCollection Pages { get; } = new PageCollection();

        public Document()
        {
        }

        /// <summary>
        /// Pages are counted with a text search for "/Type /Page" not followed by a letter, so
        /// "/Pages" is skipped; unlike Aspose.PDF, nothing is parsed, and page objects inside
        /// compressed object streams are not counted.
        /// </summary>
        public Document(string filename)
        {
            string text = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(filename));
            int count = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
            for (int i = 0; i < count; i++)
                Pages.Add();
        }

        public void Save(string outputFileName)
        {
            // Objects 1 and 2 are the catalog and the page tree; each page adds its images, its contents and itself.
            List<byte[]> objects = new List<byte[]> { null, null };
            List<string> kids = new List<string>();
            foreach (Page page in Pages)
            {
                string images = "";
                foreach (XImage image in page.Resources.Images)
                {
                    objects.Add(image.ToPdfObject());
                    images += "/" + image.Name + " " + objects.Count + " 0 R ";
                }
                string contents = string.Join("\n", page.Contents);
                objects.Add(Ascii("<< /Length " + contents.Length + " >>\nstream\n" + contents + "\nendstream"));
                objects.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /XObject << " + images
                    + ">> >> /Contents " + objects.Count + " 0 R >>"));
                kids.Add(objects.Count + " 0 R");
            }
            objects[0] = Ascii("<< /Type /Catalog /Pages 2 0 R >>");
            objects[1] = Ascii("<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>");

            using (FileStream file = File.Create(outputFileName))
            {
                StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                Write(file, Ascii("%PDF-1.4\n"));
                for (int i = 0; i < objects.Count; i++)
                {
                    xref.Append(file.Position.ToString("D10") + " 00000 n \n");
                    Write(file, Ascii((i + 1) + " 0 obj\n"));
                    Write(file, objects[i]);
                    Write(file, Ascii("\nendobj\n"));
                }
                long start = file.Position;
                Write(file, Ascii(xref + "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + start + "\n%%EOF\n"));
            }
        }

        internal static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    // Numbered from 1, as in Aspose.
    public class PageCollection : List<Page>
    {
        public new Page this[int index] => base[index - 1];

        public Page Add()
        {
            Page page = new Page();
            Add(page);
            return page;
        }
    }

    public class Page
    {
        public Resources Resources { get; } = new Resources();
        public List<Operator.PdfOperator> Contents { get; } = new List<Operator.PdfOperator>();
    }

    public class Resources
    {
        public XImageCollection Images { get; } = new XImageCollection();
    }

    public class XImageCollection : List<XImage>
    {
        public new XImage this[int index] => base[index - 1];

        public void Add(Stream imageStream)
        {
            Add(new XImage("Im" + (Count + 1), Image.FromStream(imageStream)));
        }
    }

    public class XImage
    {
        readonly Image image;

        internal XImage(string name, Image image)
        {
            Name = name;
            this.image = image;
        }

        public string Name { get; }

        // The image as a PDF image object, re-encoded as JPEG (DCTDecode).
        internal byte[] ToPdfObject()
        {
            using (MemoryStream jpeg = new MemoryStream())
            {
                image.Save(jpeg, ImageFormat.Jpeg);
                return Document.Ascii("<< /Type /XObject /Subtype /Image /Width " + image.Width + " /Height " + image.Height
                    + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n")
                    .Concat(jpeg.ToArray()).Concat(Document.Ascii("\nendstream")).ToArray();
            }
        }
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
    }
}

namespace Aspose.Pdf.DOM
{
    public class Matrix
    {
        internal readonly double[] Data;

        public Matrix(double[] matrixData)
        {
            Data = matrixData;
        }
    }
}

namespace Aspose.Pdf.Operator
{
    // A content stream operator, written as PDF text by ToString.
    public abstract class PdfOperator
    {
        public abstract override string ToString();
    }

    public class GSave : PdfOperator
    {
        public override string ToString() => "q";
    }

    public class GRestore : PdfOperator
    {
        public override string ToString() => "Q";
    }

    public class ConcatenateMatrix : PdfOperator
    {
        readonly DOM.Matrix matrix;

        public ConcatenateMatrix(DOM.Matrix matrix)
        {
            this.matrix = matrix;
        }

        public override string ToString()
        {
            return string.Join(" ", matrix.Data.Select(n => n.ToString(System.Globalization.CultureInfo.InvariantCulture))) + " cm";
        }
    }

    public class Do : PdfOperator
    {
        readonly string name;

        public Do(string name)
        {
            this.name = name;
        }

        public override string ToString() => "/" + name + " Do";
    }
}

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        /// <summary>
        /// The value is dropped here, unlike Aspose, where it sets the rendering resolution.
        /// </summary>
        public Resolution(int value)
        {
        }
    }

    // Stands in for a renderer: each page comes out as a white JPEG of the device's size.
    public class JpegDevice
    {
        readonly int width, height;

        /// <summary>
        /// Resolution and quality are ignored here, unlike Aspose's JpegDevice, which renders at
        /// that resolution and encodes at that JPEG quality.
        /// </summary>
        public JpegDevice(int width, int height, Resolution resolution, int quality)
        {
            this.width = width;
            this.height = height;
        }

        public void Process(Page page, Stream output)
        {
            using (Bitmap image = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                image.Save(output, ImageFormat.Jpeg);
            }
        }
    }
}
