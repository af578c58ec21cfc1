/*
 * Runs in one of two modes chosen by the first argument, and exits silently when it is missing or
 * empty. "deleteflag" deletes the flag file that PrintImage waits on, finding it by the same
 * user-mode or data-folder rule. Any other value is treated as an image path and printed.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Microsoft.Win32;

namespace Image2Pdf995
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) { return; }
            if (args[0].Length == 0) { return; }

            // This branch is the command line that PrintImage writes into the ProcessPDF entry.
            if (args[0] == "deleteflag")
            {
                Pdf995Routines r = new Pdf995Routines();
                string szRoot;
                szRoot = "";
                r.GetPdf995Path(out szRoot);
                string flagfile = "";
                if (r.RunUserModeConversion())
                {
                    flagfile = r.GetUserModeRoot() + @"pdf995\flag";
                }
                else
                {
                    flagfile = r.GetDataFolderRoot(szRoot) + @"pdf995\flag";
                }
                // No error is raised if the flag file is already gone.
                File.Delete(flagfile);
                return;
            }

            if (!File.Exists(args[0]))
            {
                System.Windows.Forms.MessageBox.Show(String.Format("File {0} does not exist.", args[0]));
                return;
            }


            ImagePrinter printer = new ImagePrinter();

            printer.PrintImage(args[0]);
        }
    }
}
