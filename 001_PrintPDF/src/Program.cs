/*
 * Loads the PDF named by the first command-line argument from a fixed folder and prints it on the
 * default printer.
 */
using System.Drawing.Printing;
using PdfiumViewer;

namespace PrintPDF
{
    class Program
    {

        static void Main(string[] args)
        {
            // A new PrinterSettings holds the default printer's name, which is copied onto the
            // print document below.
            PrinterSettings printerSettings = new PrinterSettings();

            using (var document = PdfiumViewer.PdfDocument.Load(@"C:\ProgramData\LannoFen\" + args[0]))
            {
                using (PrintDocument printDocument = document.CreatePrintDocument())
                {

                    printDocument.PrinterSettings.PrintFileName = args[0];
                    printDocument.PrinterSettings.PrinterName = printerSettings.PrinterName;
                    printDocument.DocumentName = args[0];
                    // StandardPrintController prints without showing a status dialog.
                    printDocument.PrintController = new StandardPrintController();
                    printDocument.Print();
                }
            }
        }

    }
}
