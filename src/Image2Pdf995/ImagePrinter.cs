/*
 * Prints each frame of a multi-page image on the printer named "PDF995", one frame per page, and
 * then waits for a flag file to be removed. PrintImage counts the frames and saves the INI entry
 * "ProcessPDF". It points that entry at this executable with the "deleteflag" argument and creates
 * the flag file. It then prints, polls until the flag is gone or two minutes pass, and restores
 * the saved entry. PrintDocument calls Print_Handler once per page. The handler reopens the file,
 * draws the frame indexed by gl_nCurrentPage, and advances that counter.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Text;

namespace Image2Pdf995
{
class ImagePrinter
{
    string _imagefilename;
    /// <summary>
    /// Set by PrintImage from the page-frame count; Print_Handler compares it with gl_nCurrentPage
    /// to decide whether more pages follow.
    /// </summary>
    int gl_nTotalPageCount;
    /// <summary>
    /// Zero-based index of the next frame to print; PrintImage does not reset it.
    /// </summary>
    int gl_nCurrentPage;
    private static bool ThumbnailAbort()
    {
        // there are no special circumstances
        return false;
    }
    /// <summary>
    /// Passed to GetThumbnailImage, which never aborts because ThumbnailAbort always returns false.
    /// </summary>
    Image.GetThumbnailImageAbort thumbnail_callback =
            new Image.GetThumbnailImageAbort(ThumbnailAbort);
    private void Print_Handler(System.Object sender, PrintPageEventArgs e)
    {
        Image objpicture;
        // The image is reopened on every page because only its file name is kept between handler
        // calls.
        objpicture = Image.FromFile(_imagefilename);
        Guid dimensionGuid = objpicture.FrameDimensionsList[0];
        FrameDimension dimension = new FrameDimension(dimensionGuid);
        objpicture.SelectActiveFrame(dimension, gl_nCurrentPage);
        System.Drawing.RectangleF bounds = e.Graphics.VisibleClipBounds;
        if (bounds.IsEmpty) bounds = e.PageBounds;
        // Picks the smaller ratio so the whole frame fits, e.g. bounds 800 wide by 1000 tall and
        // an image 1600 by 1200 give min(0.83, 0.5) = 0.5.
        double scalingfactor = Math.Min(bounds.Height / objpicture.Height, bounds.Width / objpicture.Width);
        System.Drawing.Image thumbnail = objpicture.GetThumbnailImage((int)(objpicture.Height * scalingfactor), (int)(objpicture.Width * scalingfactor), thumbnail_callback, IntPtr.Zero);
        // The thumbnail is used only for its size; the rectangle comes out as the image size times
        // scalingfactor, 800 by 600 in the example above, anchored at the top-left corner.
        e.Graphics.DrawImage(objpicture, new Rectangle(0, 0, thumbnail.Height, thumbnail.Width));
        gl_nCurrentPage = gl_nCurrentPage + 1;

        // With 3 frames, after the first page the counter is 1 and printing continues; after the
        // third it is 3 and printing stops.
        if (gl_nTotalPageCount > gl_nCurrentPage)
        {
            e.HasMorePages = true;
        }
        else
        {
            e.HasMorePages = false;
        }
    }

    public void PrintImage(String imagefilename)
    {
        _imagefilename = imagefilename;
        Image objpicture;
        objpicture = Image.FromFile(_imagefilename);
        try
        {
            // If counting page frames throws, the message is written to the console and nothing is
            // printed.
            gl_nTotalPageCount = objpicture.GetFrameCount(FrameDimension.Page);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return;
        }

        PrintDocument MyDocument = new PrintDocument();
        MyDocument.PrinterSettings.PrinterName = "PDF995";
        MyDocument.PrintPage += new PrintPageEventHandler(Print_Handler);

        Pdf995Routines Pdfroutines = new Pdf995Routines();
        string szRoot;
        szRoot = "";
        Pdfroutines.GetPdf995Path(out szRoot);

        string iniName;
        bool runUser = Pdfroutines.RunUserModeConversion();
        if (runUser == true)
        {
            iniName = Pdfroutines.GetUserModeIniFile();
        }
        else
        {
            Pdfroutines.GetPdf995Path(out szRoot);
            iniName = szRoot + @"pdf995\res\pdf995.ini";
        }
        StringBuilder prevVal = new StringBuilder(2056);
        // Saved so the entry can be restored once printing finishes.
        Pdfroutines.getPrivateProfileString("Parameters", "ProcessPDF", "", prevVal, 2056, iniName);
        string prevString = prevVal.ToString();

        // The entry becomes this executable's path followed by " deleteflag", which Program.Main
        // handles by deleting the flag file.
        Pdfroutines.writePrivateProfileString("Parameters", "ProcessPDF", Pdfroutines.GetPathToSelf() + " deleteflag", iniName);
        string flagfile = "";
        if (runUser == true)
        {
            flagfile = Pdfroutines.GetUserModeRoot() + @"pdf995\flag";
        }
        else
        {
            flagfile = Pdfroutines.GetDataFolderRoot(szRoot) + @"pdf995\flag";
        }
        // The flag must exist before printing, because the wait loop below ends as soon as it is
        // missing.
        FileStream fr = File.Create(flagfile);
        fr.Close();
        MyDocument.Print();

        MyDocument.Dispose();
        // Polls every 100 ms; after two minutes it stops waiting, restores the INI entry anyway
        // and leaves any remaining flag file in place.
        DateTime deadline = DateTime.UtcNow.AddMinutes(2);
        while (File.Exists(flagfile) == true && DateTime.UtcNow < deadline)
        {
            System.Threading.Thread.Sleep(100);
        }

        Pdfroutines.writePrivateProfileString("Parameters", "ProcessPDF", prevString, iniName);
    }
}
}
