using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace solbeNo
{
  class Helper
  {
    [DllImport("user32.dll")]
    static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll")]

    static extern bool EmptyClipboard();

    [DllImport("user32.dll")]

    static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

    [DllImport("user32.dll")]
    static extern bool CloseClipboard();

    [DllImport("gdi32.dll")]
    static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);

    [DllImport("gdi32.dll")]
    static extern bool DeleteEnhMetaFile(IntPtr hemf);

    [DllImport("user32.dll")]
    static extern int IsClipboardFormatAvailable(int wFormat);

    [DllImport("user32.dll")]
    static extern IntPtr GetClipboardData(int wFormat);

    // Windows Constants

    // Clipboard Format
    private const int CF_ENHMETAFILE = 14;

    /// <summary>
    /// Puts a copy of mf on the clipboard as CF_ENHMETAFILE and returns true only when the
    /// clipboard accepts it. After GetHenhmetafile, mf can no longer be drawn or saved, so callers
    /// must not use it after this call.
    /// </summary>
    public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf)
    {
            bool bResult = false;
            IntPtr hEMF, hEMF2;
            hEMF = mf.GetHenhmetafile();
            if (!hEMF.Equals(IntPtr.Zero))
            {
                // The clipboard takes ownership of this copy once SetClipboardData succeeds, so
                // only the first handle is deleted below.
                hEMF2 = CopyEnhMetaFile(hEMF, IntPtr.Zero);
                if (!hEMF2.Equals(IntPtr.Zero))
                {
                    if (OpenClipboard(hWnd))
                    {
                        if (EmptyClipboard())
                        {
                            IntPtr hRes = SetClipboardData(CF_ENHMETAFILE, hEMF2);
                            bResult = hRes.Equals(hEMF2);
                            CloseClipboard();
                        }
                    }
                }
                DeleteEnhMetaFile(hEMF);
            }
            return bResult;
        }

    /// <summary>
    /// Returns null when the clipboard cannot be opened or holds no enhanced metafile. The result
    /// wraps its own copy of the handle and deletes it on dispose, so the caller should dispose it.
    /// </summary>
    public static Metafile GetEnhMetafileOnClipboard(IntPtr hWnd)
    {
      Metafile TheMetafile = null;
      // Open(and lock) the clipboard
      if (OpenClipboard(hWnd))
      {
        try
        {
          // Make sure a metafile is on the clipboard.
          if (IsClipboardFormatAvailable(CF_ENHMETAFILE) != 0)
          {
            // Get the handle to the Windows metafile copied to the 
            // clipboard.
            IntPtr hData = GetClipboardData(CF_ENHMETAFILE);
            // Create a new .NET Framework Metafile instance 
            // based on a copy of the Windows metafile handle, which the clipboard still owns.
            TheMetafile = new Metafile(CopyEnhMetaFile(hData, IntPtr.Zero), true);
          }
        }
        finally
        {
          // Close (and unlock) the clipboard
          CloseClipboard();
        }
      }
      return TheMetafile;
    }

  }
}
