// Replacement for the PdfiumViewer library: the PDFium calls that PdfDocument makes.
using System;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    internal static class NativeMethods
    {
        // The dllmap in PdfiumViewer.dll.config points this name at the PDFium build for the CPU.
        private const string Pdfium = "pdfium";

        public const int FPDFBitmap_BGRA = 4;
        public const int FPDF_ANNOT = 0x01;
        public const int FPDF_PRINTING = 0x800;

        [DllImport(Pdfium)]
        public static extern void FPDF_InitLibrary();

        [DllImport(Pdfium)]
        public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);

        [DllImport(Pdfium)]
        public static extern uint FPDF_GetLastError();

        [DllImport(Pdfium)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport(Pdfium)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(Pdfium)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

        [DllImport(Pdfium)]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(Pdfium)]
        public static extern double FPDF_GetPageWidth(IntPtr page);

        [DllImport(Pdfium)]
        public static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport(Pdfium)]
        public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr buffer, int stride);

        [DllImport(Pdfium)]
        public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport(Pdfium)]
        public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Pdfium)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX,
            int sizeY, int rotate, int flags);
    }
}
