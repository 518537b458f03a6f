// Stand-in for Microsoft Word's interop assembly: Word is a host program that can't be had here.
// Only the members that solbeNo calls. It opens a .docx (a zip: the text is in word/document.xml),
// splits its paragraphs into pages at the page breaks, and gives each page as an A4-sized image of its text.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Stubs;

namespace Microsoft.Office.Interop.Word
{
    public enum WdStatistic { wdStatisticPages = 2 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public class _Application
    {
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class ApplicationClass : _Application
    {
    }

    public class Documents
    {
        /// <summary>
        /// Only FileName is used here; Word honours the other arguments, such as ReadOnly and
        /// PasswordDocument.
        /// </summary>
        public _Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return new _Document((string)FileName);
        }
    }

    public class _Document
    {
        static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public List<Window> Windows { get; } = new List<Window> { new Window() };

        internal _Document(string fileName)
        {
            Pages pages = Windows[0].Panes[0].Pages;
            pages.Add(new Page());
            using (ZipArchive zip = ZipFile.OpenRead(fileName))
            {
                XDocument document = XDocument.Load(zip.GetEntry("word/document.xml").Open());
                foreach (XElement paragraph in document.Descendants(w + "p"))
                {
                    string line = "";
                    foreach (XElement part in paragraph.Descendants())
                    {
                        if (part.Name == w + "t")
                            line += part.Value;
                        else if (part.Name == w + "br" && (string)part.Attribute(w + "type") == "page")
                        {
                            pages.Last().Lines.Add(line);
                            line = "";
                            pages.Add(new Page());
                        }
                    }
                    pages.Last().Lines.Add(line);
                }
            }
        }

        /// <summary>
        /// Statistic is ignored and the result is one more than the number of explicit page breaks,
        /// unlike Word, which returns the statistic asked for and counts pages as laid out.
        /// </summary>
        public int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes)
        {
            return Windows[0].Panes[0].Pages.Count;
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Window
    {
        public List<Pane> Panes { get; } = new List<Pane> { new Pane() };
    }

    public class Pane
    {
        public Pages Pages { get; } = new Pages();
    }

    // Numbered from 1, as in Word.
    public class Pages : List<Page>
    {
        public new Page this[int index] => base[index - 1];
    }

    public class Page
    {
        internal List<string> Lines { get; } = new List<string>();

        // PNG bytes of the page's image (794 x 1123 pixels, A4 at 96 dpi).
        public object EnhMetaFileBits
        {
            // Word gives enhanced metafile data here, not PNG bytes.
            get
            {
                using (Bitmap image = OfficeFile.DrawText(Lines, 794, 1123))
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}
