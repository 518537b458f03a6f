/*
 * A command-line converter with two modes. With five or more arguments it builds a PDF from every
 * file in an image folder, one image per page. Otherwise it renders a Word, PowerPoint or PDF file
 * to numbered JPEG files in an output folder, picking the converter from the text after the last
 * dot of the input path. Each converter resets and counts per-page failures through a ref
 * parameter. The Word and PowerPoint converters also store the text of a whole-run exception in
 * the shared static field that Main prints when the result is false.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;

using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using System.Windows.Forms;

using System.Drawing.Imaging;
using Word = Microsoft.Office.Interop.Word;
using System.Security.AccessControl;

namespace solbeNo
{
    class Program
    {
        /// <summary>
        /// Set only by the outer catch blocks of DocToImage and pptToImage. When pdf2Image or the
        /// unsupported-type branch gives false, Main prints the failure line with whatever this
        /// holds, which in a fresh run is empty.
        /// </summary>
        static private string m_strErrorInfo = string.Empty;
        public enum Definition
        {
            One = 1, Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8, Nine = 9, Ten = 10
        }

        /// <summary>
        /// Writes pages as 1.jpg, 2.jpg and so on. A failed page is counted and its partial file
        /// deleted, and the loop moves on. The result is false only when the failure count equals
        /// the page count: 3 failures out of 5 pages still returns true with nFailCount 3, and a
        /// document with zero pages returns false because 0 equals 0.
        /// </summary>
        private static bool pdf2Image(string pdfInputPath,
              string imageOutputPath, ref int nFailCount, bool bType)
        {
            // Plain concatenation, so the license file is looked up directly in the application's
            // base directory.
            string strLic = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Aspose.Total.lic";
            new Aspose.Pdf.License().SetLicense(strLic);

            nFailCount = 0;
            bool bRes = true;

            Aspose.Pdf.Document pdfDocument = new Aspose.Pdf.Document(pdfInputPath);

            // Specify image dimensions
            int quality = 100;     //1  ~   100  危险的数字，可以自己试验。
            Aspose.Pdf.Devices.Resolution resolution = new Aspose.Pdf.Devices.Resolution(150);
            // Every page goes through this one device, so all pages are rendered at the same fixed
            // 1190 by 1684 size with the same resolution and quality settings.
            Aspose.Pdf.Devices.JpegDevice jpgDevice = new Aspose.Pdf.Devices.JpegDevice(1190, 1684, resolution, quality);



            Console.WriteLine("current convert pages {0}", pdfDocument.Pages.Count);
            // Aspose page indexes start at 1, so the loop runs 1 through Count inclusive, and the
            // index doubles as the output file name.
            for (int pageCount = 1; pageCount <= pdfDocument.Pages.Count; pageCount++)
            {
                string strOutPath = Path.Combine(imageOutputPath, string.Format("{0}.jpg", pageCount));

                // Prepare stream for saving image
                FileStream imageStream = new FileStream(strOutPath, FileMode.OpenOrCreate);
                // Convert a particular page and save the image to stream
                try
                {
                    jpgDevice.Process(pdfDocument.Pages[pageCount], imageStream);
                    // Close stream
                    imageStream.Close();

                    Console.WriteLine("current convert index {0}", pageCount);

                    // With bType false the loop stops after the first page that converts. Pages
                    // that fail before it do not stop the loop.
                    if (!bType)
                        break;
                }
                catch (Exception ex)
                {
                    imageStream.Close();
                    // Removes the partial output so a failed page leaves no file under its number.
                    File.Delete(strOutPath);
                    nFailCount++;
                    Console.WriteLine("current convert index {0} fail, reason:{1}", pageCount, ex.Message);
                }
            }

            if (nFailCount == pdfDocument.Pages.Count)
                bRes = false;

            return bRes;

        }



        /// <summary>
        /// Each image is drawn 595 units wide with its height scaled by screenHeight/screenWidth
        /// and centred in an 842-unit height. For a 1920x1080 screen: height = 595*1080/1920 =
        /// 334.6875, truncated to 334; y = (842-334)/2 = 254; ey = 842-254 = 588.
        /// </summary>
        public static void MakePdf(string imagePath, string pdfName, int screenWidth, int screenHeight)
        {
            string strLic = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Aspose.Total.lic";
            new Aspose.Pdf.License().SetLicense(strLic);            

            Aspose.Pdf.Document pdf = new Aspose.Pdf.Document();    //  建立空白pdf文件对象
            DirectoryInfo TheFolder = new DirectoryInfo(imagePath);//获取文件目录
            int x = 0;
            int width = 595;
            int height = (int)((float)width * screenHeight / screenWidth);
            int y = (int)((842 - height) / (float)2);
            int ey = (int)(842 - (842 - height) / (float)2);

            foreach (FileInfo file in TheFolder.GetFiles())
            {
                // Every file returned by GetFiles becomes a page, in the order returned, with no
                // filter on the extension.
                Aspose.Pdf.Page page = pdf.Pages.Add();
                FileStream imageStream = new FileStream(file.FullName, FileMode.Open);
                page.Resources.Images.Add(imageStream);

                // GSave here and GRestore below bracket the matrix so it applies only to this
                // image's drawing. The rectangle is given as corners (x, y) and (width, ey), so in
                // the 1920x1080 example the matrix becomes {595, 0, 0, 334, 0, 254}. This
                // stretches the unit-square image to 595 by 334 and lifts it 254 units.
                page.Contents.Add(new Aspose.Pdf.Operator.GSave());
                //创建一个矩形，这个矩形假定是一个PDF画纸的起始点以及终止点。
                Aspose.Pdf.Rectangle rectangle = new Aspose.Pdf.Rectangle(x, y, width, ey);
                // 定义矩阵（endX-startX）（0）（0）（endY-startY）（startX）（startY），其变换公式如下：
                //[x,][y,][z]=[a,][0][m]
                //[0,][b,][n]=[x,][ y,][z]*
                //[0,][0][1]=[0][0][1]
                //a-->横向放大倍数
                //b-->纵向放大倍数
                //m-->横向平移距离
                //n-->纵向平移距离
                Aspose.Pdf.DOM.Matrix matrix = new Aspose.Pdf.DOM.Matrix(new double[] { rectangle.URX - rectangle.LLX, 0, 0, rectangle.URY - rectangle.LLY, rectangle.LLX, rectangle.LLY });
                //Concatenate matrix
                page.Contents.Add(new Aspose.Pdf.Operator.ConcatenateMatrix(matrix));
                // Images in the resource collection are indexed from 1, so index Count is the
                // image added for this page a few lines above.
                Aspose.Pdf.XImage ximage = (page.Resources.Images[page.Resources.Images.Count]);
                //Add command to page contents paragraph, this command shows the image file, ^do^
                page.Contents.Add(new Aspose.Pdf.Operator.Do(ximage.Name));
                page.Contents.Add(new Aspose.Pdf.Operator.GRestore());
            }
            pdf.Save(pdfName);
        }

        /// <summary>
        /// Encodes with the system default code page, converts those bytes to UTF-8, then decodes
        /// the UTF-8 bytes with the default code page again. The returned string therefore carries
        /// the UTF-8 byte sequence as default-code-page characters; pure ASCII input comes back
        /// unchanged.
        /// </summary>
        public static string get_utf8(string unicodeString)
        {
            Byte[] encodedBytes = Encoding.Default.GetBytes(unicodeString);
            Byte[] utf8Bytes = Encoding.Convert(Encoding.Default, Encoding.UTF8, encodedBytes);
            return Encoding.Default.GetString(utf8Bytes);
        }



        /// <summary>
        /// Opens the document in a hidden Word instance and walks every window and pane. Each
        /// page's enhanced-metafile bytes are drawn onto a white bitmap of the same size and saved
        /// as &lt;page&gt;.jpg. filePath and imagePath are passed by ref but only read.
        /// </summary>
        public static bool DocToImage(ref string filePath, ref string imagePath, ref int nFailCount, bool bType)
        {
            Word._Application word = null;
            Word._Document doc = null;
            bool bRes = true;
            object missing = Missing.Value;

            nFailCount = 0;


            try
            {
                word = new Word.ApplicationClass();
                word.Visible = false;

                object isVisible = false;
                object fileName = filePath;
                doc = word.Documents.Open(ref fileName, ref missing,
                    ref isVisible, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                // The statistic is only printed. The loops below use each pane's own Pages
                // collection instead.
                int pages = doc.ComputeStatistics(Microsoft.Office.Interop.Word.WdStatistic.wdStatisticPages, ref missing);

                Console.WriteLine("current convert pages {0}", pages);

                int nErrorCount = 0;
                foreach (Word.Window window in doc.Windows)
                {
                    {
                        foreach (Word.Pane pane in window.Panes)
                        {
                            // Page numbers restart at 1 for each pane.
                            int tempCount = 1;
                            while (tempCount <= pane.Pages.Count)
                            {
                                Word.Page page = null;

                                try
                                {
                                    // Fetching a page can throw. The same index is retried, and
                                    // the continue skips the increment at the end of the loop.
                                    // After ten consecutive failures the index is skipped without
                                    // adding to nFailCount, and a successful fetch resets the
                                    // streak.
                                    page = pane.Pages[tempCount];
                                }
                                catch (Exception)
                                {
                                    nErrorCount++;
                                    if (nErrorCount == 10)
                                    {
                                        nErrorCount = 0;
                                        tempCount++;
                                    }
                                    continue;
                                }

                                nErrorCount = 0;

                                try
                                {
                                    // The image is read from this stream, which stays open while
                                    // img is drawn, since GDI+ reads from a stream-backed image
                                    // for its lifetime.
                                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream((byte[])page.EnhMetaFileBits))
                                    {

                                        System.Drawing.Image img = System.Drawing.Image.FromStream(ms);
                                        using (Bitmap newImg = new Bitmap(img.Width, img.Height))
                                        {
                                            // Copies the source DPI so the saved JPEG carries the
                                            // same resolution as the metafile image.
                                            newImg.SetResolution(img.HorizontalResolution, img.VerticalResolution);

                                            using (Graphics g = Graphics.FromImage(newImg))
                                            {
                                                // A new Bitmap starts transparent and JPEG keeps no
                                                // alpha, so the background is filled white before
                                                // the page is drawn.
                                                g.Clear(Color.White);
                                                g.DrawImageUnscaled(img, 0, 0);

                                            }

                                            ////Set image name formate: index.jpg in the output folder
                                            string newImgPath = Path.Combine(imagePath, string.Format("{0}.jpg", tempCount));
                                            newImg.Save(newImgPath, ImageFormat.Jpeg);

                                            Console.WriteLine("current convert index {0}", tempCount);
                                        }
                                    }

                                    // This break leaves only the page loop of the current pane.
                                    // Other panes and windows are still processed.
                                    if (!bType)
                                        break;

                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("current convert index {0} fail, reason:{1}", tempCount, ex.ToString());
                                    nFailCount++;
                                }
                                tempCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when Word cannot start, the file cannot be opened, or a window or pane
                // enumeration throws. Per-page errors are handled inside.
                m_strErrorInfo = ex.ToString();
                bRes = false;
            }
            finally
            {
                // Closes the document without saving, quits Word, and releases both COM objects so
                // the Word process can exit. The document is closed before Word quits.
                if (word != null)
                {
                    object SaveChanges = Word.WdSaveOptions.wdDoNotSaveChanges;
                    if (doc != null)
                        doc.Close(ref SaveChanges, ref missing, ref missing);
                    word.Quit(ref SaveChanges, ref missing, ref missing);

                    if (Marshal.IsComObject(word))
                    {
                        if (doc != null)
                            Marshal.ReleaseComObject(doc);
                        Marshal.ReleaseComObject(word);
                    }
                }
            }

            return bRes;
        }

        /// <summary>
        /// Opens the presentation without a window and exports each slide as &lt;n&gt;.jpg, sized
        /// to the primary screen's bounds. slidecount is incremented before the try, so a failed
        /// slide still uses up its number. With bType false, export stops after the first slide
        /// that succeeds.
        /// </summary>
        public static bool pptToImage(ref string filePath, ref string imagePath, ref int nFailCount, bool bType)
        {
            PowerPoint.Application pptApplication = null;
            PowerPoint.Presentation presentation = null;
            int slidecount = 0;
            bool bRes = true;
            nFailCount = 0;

            try
            {
                pptApplication = new PowerPoint.Application();
                presentation = pptApplication.Presentations.Open(filePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);

                Console.WriteLine("current convert pages {0}", presentation.Slides.Count);

                foreach (PowerPoint.Slide slide in presentation.Slides)
                {
                    slidecount++;
                    try
                    {
                        slide.Export(Path.Combine(imagePath, string.Format("{0}.jpg", slidecount)), "jpg"
                                            , System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width,
                                              System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);

                        Console.WriteLine("current convert index {0}", slidecount);

                        if (!bType)
                            break;
                    }
                    catch (Exception ex)
                    {
                        nFailCount++;
                        Console.WriteLine("current convert index {0} fail, reason:{1}", slidecount, ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                m_strErrorInfo = ex.ToString();
                bRes = false;
            }
            finally
            {
                if (presentation != null)
                    presentation.Close();
                if (pptApplication != null)
                    pptApplication.Quit();
                // Unlike DocToImage, no COM object is released through Marshal here. A garbage
                // collection is forced after Quit instead.
                GC.Collect();
            }
            return bRes;
        }

        static void Main(string[] args)
        {
            // PDF mode expects [imageFolder, outputFolder, pdfName, screenWidth, screenHeight].
            // For example, "imgs out a.pdf 1920 1080" writes out\a.pdf on Windows. int.Parse
            // throws if either size is not a number.
            if (args.Length >= 5)
            {
                //图片路径
                string strImgPath = args[0].Replace('/', Path.DirectorySeparatorChar);
                //文件输出pdf路径
                string strOutPath = args[1];
                strOutPath = strOutPath.Replace('/', Path.DirectorySeparatorChar);
                // Runs before the file name is appended, so the rights go on the output folder.
                // Its result is ignored.
                SetAccess("Users", strOutPath); //设置文件夹读写权限
                strOutPath = strOutPath + Path.DirectorySeparatorChar + args[2];

                MakePdf(strImgPath, strOutPath, int.Parse(args[3]),int.Parse(args[4]));
                return;
            }

            // Conversion mode needs at least the input file (args[0]) and the output image folder
            // (args[1]).
            if (args.Length < 2)
            {
                Console.WriteLine("Start parameter exception");
                return;
            }

            string filePath = args[0];
            //兼容斜杆
            filePath = filePath.Replace('/', Path.DirectorySeparatorChar);
            string imgPath = args[1];
            imgPath = imgPath.Replace('/', Path.DirectorySeparatorChar);

            SetAccess("Users", imgPath); //设置文件夹读写权限

            //==========================参数设置==========================//
            //other file convert set
            bool bAllPages = true;//convert all pages      


            //Check whether the file exists
            if (!File.Exists(filePath))
            {
                // Only a message is printed. Execution continues, and the chosen converter's own
                // failure then decides the result.
                Console.WriteLine("File is not exist !");
            }
            ////////////////////////Check complete////////////////////////////////
            string[] splitName = filePath.Split('.');
            // Whatever follows the last dot is compared case-sensitively, so "report.DOCX" falls
            // to the unsupported branch. A path with no dot yields the whole path.
            string fileType = splitName[splitName.Length - 1];
            bool bRes = true;
            int nFailCount = 0;

            if (fileType == "doc" || fileType == "docx")
            {
                bRes = DocToImage(ref filePath, ref imgPath, ref nFailCount, bAllPages);
            }
            else if (fileType == "ppt" || fileType == "pptx")
            {
                bRes = pptToImage(ref filePath, ref imgPath, ref nFailCount, bAllPages);
            }
            else if (fileType == "pdf")
            {
                bRes = pdf2Image(filePath, imgPath, ref nFailCount, bAllPages);
            }
            else
            {
                Console.WriteLine("File is not support !");
                bRes = false;
            }


            // Success prints the per-page failure count. Failure prints the stored reason after
            // conversion through get_utf8.
            if (bRes)
                Console.WriteLine("convert success|fail_page_count={0}", nFailCount);
            else
                Console.WriteLine(get_utf8("convert-result fail reason:" + m_strErrorInfo));

        }

        /// <summary>
        /// Returns false on non-NT platforms. First it sets a FullControl rule for the user on the
        /// folder itself with no inheritance. Then it adds an inherit-only FullControl rule that
        /// new files and subfolders receive. Both edits go to the in-memory security object and are
        /// written by one SetAccessControl call, so if either modification reports failure nothing
        /// is written.
        /// </summary>
        private static bool SetAccess(string user, string folder)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            //FILE_ALL_ACCESS 文件的所有权限
            FileSystemAccessRule fsa = new FileSystemAccessRule(user, FileSystemRights.FullControl, InheritanceFlags.None,
                PropagationFlags.NoPropagateInherit, AccessControlType.Allow);

            DirectoryInfo dir = new DirectoryInfo(folder);
            DirectorySecurity dirSec = dir.GetAccessControl(AccessControlSections.Access);
            bool result;
            dirSec.ModifyAccessRule(AccessControlModification.Set, fsa, out result);

            if (!result)
            {
                return false;
            }

            //OBJECT_INHERIT_ACE 继承标志 不能继承所有权限
            fsa = new FileSystemAccessRule(user, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
               PropagationFlags.InheritOnly, AccessControlType.Allow);

             dirSec.ModifyAccessRule(AccessControlModification.Add, fsa, out result);

            if (!result)
            {
                return false;
            }

            dir.SetAccessControl(dirSec);
            return true;


        }

    }
}
