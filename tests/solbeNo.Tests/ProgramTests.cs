/*
 * Each test runs solbeNo.exe as a separate mono process and checks its console output and the
 * files it leaves behind. Before a run, the test builds its input in a random temporary folder: a
 * .docx or .pptx zip with minimal XML, a tiny PDF, or a folder of PNGs. Dispose then deletes that
 * folder. The Word and PowerPoint runs must report two pages and leave 1.jpg and 2.jpg with dark
 * text pixels. The PDF jobs must name the licence file and leave no output.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace solbeNo.Tests
{
    // Each test runs the built solbeNo.exe under Mono, as a user does, on input made in a fresh folder.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder;
        /// GetRandomFileName only makes a name, and CreateDirectory creates it.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            // Recursive, so the output images and subfolders go too; a file still held open makes
            // this throw.
            Directory.Delete(folder, true);
        }

        static string Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "solbeNo.exe");
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe fills up and stalls the child; the result is all of stdout
                // followed by all of stderr, not interleaved.
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return output;
            }
        }

        string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
        }

        // Writes a zip of the parts given as name, XML, name, XML…
        static void WriteZip(string path, params string[] parts)
        {
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                for (int i = 0; i < parts.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(parts[i]).Open()))
                        writer.Write(parts[i + 1]);
        }

        /// <summary>
        /// GetBrightness is HSL lightness, 1 for white and 0 for black, so text drawn in black
        /// counts; it returns at the first dark pixel, while an all-white page is scanned in full
        /// and gives false.
        /// </summary>
        static bool HasDarkPixels(Bitmap image)
        {
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                        return true;
            return false;
        }

        [Fact]
        public void MainReportsWrongStartUnsupportedAndMissingFiles()
        {
            Assert.Contains("Start parameter exception", Run("onlyone"));
            // Four arguments, one fewer than the images-to-PDF job below passes.
            Assert.Contains("convert-result fail reason:", Run(folder, folder, "book.pdf", "1280"));

            string unsupported = Run(Path.Combine(folder, "notes.txt"), folder);
            Assert.Contains("File is not support !", unsupported);
            Assert.Contains("convert-result fail reason:", unsupported);

            string output = Run(Path.Combine(folder, "missing.docx"), folder);
            // The "not exist" message must come before the fail reason, not only somewhere in the
            // output.
            int notExist = output.IndexOf("File is not exist !");
            Assert.True(notExist >= 0, output);
            Assert.True(output.IndexOf("convert-result fail reason:") > notExist, output);
        }

        [Fact]
        public void WordFileGivesAnImageOfEachPage()
        {
            string docx = Path.Combine(folder, "report.docx");
            WriteZip(docx, "word/document.xml",
                "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                + "<w:p><w:r><w:t>First page</w:t></w:r></w:p>"
                + "<w:p><w:r><w:br w:type=\"page\"/><w:t>Second page</w:t></w:r></w:p></w:body></w:document>");
            string output = Run(docx, Folder("out"));

            Assert.Contains("current convert pages 2", output);
            Assert.Contains("convert success|fail_page_count=0", output);
            foreach (string page in new[] { "1.jpg", "2.jpg" })
                using (Bitmap image = new Bitmap(Path.Combine(folder, "out", page)))
                    Assert.True(HasDarkPixels(image), page);
        }

        [Fact]
        public void PowerPointFileGivesAnImageOfEachSlideAtTheScreenSize()
        {
            string pptx = Path.Combine(folder, "deck.pptx");
            WriteZip(pptx, new[] { 1, 2 }.SelectMany(number => new[] { "ppt/slides/slide" + number + ".xml",
                "<p:sld xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" "
                + "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><p:cSld><p:spTree><p:sp><p:txBody>"
                + "<a:p><a:r><a:t>Slide " + number + "</a:t></a:r></a:p></p:txBody></p:sp></p:spTree></p:cSld></p:sld>" }).ToArray());
            string output = Run(pptx, Folder("out"));

            Assert.Contains("current convert pages 2", output);
            Assert.Contains("convert success|fail_page_count=0", output);
            foreach (string slide in new[] { "1.jpg", "2.jpg" })
                using (Bitmap image = new Bitmap(Path.Combine(folder, "out", slide)))
                {
                    // The slide image must be exactly the primary screen's size, which ties the
                    // export size to the display.
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, image.Size);
                    Assert.True(HasDarkPixels(image), slide);
                }
        }

        [Fact]
        public void PdfJobEndsAtTheLicenceCheck()
        {
            string pdf = Path.Combine(folder, "doc.pdf");
            // It holds one object matching "/Type /Page"; the "/Type /Pages" object does not
            // count, so the page count is 1.
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n"
                + "2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n%%EOF\n");
            string output = Run(pdf, Folder("out"));

            // The output must name the licence file the job tried to load.
            Assert.Contains("Aspose.Total.lic", output);
            Assert.False(File.Exists(Path.Combine(folder, "out", "1.jpg")));
        }

        [Fact]
        public void ImagesToPdfJobEndsAtTheLicenceCheck()
        {
            string images = Folder("imgs");
            // Two 64 by 48 PNGs, saved straight from new bitmaps with no drawing.
            foreach (string name in new[] { "1.png", "2.png" })
                using (Bitmap image = new Bitmap(64, 48))
                    image.Save(Path.Combine(images, name), ImageFormat.Png);
            // Five arguments: the image folder, the output folder, the PDF name and two numbers.
            string output = Run(images, Folder("out"), "book.pdf", "1280", "1024");

            Assert.Contains("Aspose.Total.lic", output);
            Assert.False(File.Exists(Path.Combine(folder, "out", "book.pdf")));
        }
    }
}
