// Replacement for the PdfiumViewer library: a PDF document opened and rendered by PDFium.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private IntPtr _data;
        private IntPtr _document;

        static PdfDocument()
        {
            NativeMethods.FPDF_InitLibrary();
        }

        private PdfDocument(byte[] content)
        {
            // PDFium reads the document from this memory for as long as it is open.
            _data = Marshal.AllocHGlobal(content.Length);
            Marshal.Copy(content, 0, _data, content.Length);
            _document = NativeMethods.FPDF_LoadMemDocument(_data, content.Length, null);
            if (_document != IntPtr.Zero) return;
            var error = NativeMethods.FPDF_GetLastError();
            Marshal.FreeHGlobal(_data);
            _data = IntPtr.Zero;
            throw new IOException("PDFium could not open the document (error " + error + ").");
        }

        /// <summary>
        /// Reads the file through the .NET file API, so the runtime's path mapping applies.
        /// </summary>
        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        internal int PageCount => NativeMethods.FPDF_GetPageCount(_document);

        public PrintDocument CreatePrintDocument()
        {
            return new PdfPrintDocument(this);
        }

        /// <summary>
        /// Renders a page at the given resolution into a bitmap on a white background.
        /// </summary>
        internal Bitmap RenderPage(int index, float dpi)
        {
            var page = NativeMethods.FPDF_LoadPage(_document, index);
            if (page == IntPtr.Zero) throw new IOException("PDFium could not load page " + (index + 1) + ".");
            try
            {
                // Page sizes are in points, 72 to the inch.
                var width = Math.Max(1, (int)(NativeMethods.FPDF_GetPageWidth(page) * dpi / 72));
                var height = Math.Max(1, (int)(NativeMethods.FPDF_GetPageHeight(page) * dpi / 72));
                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
                try
                {
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(width, height, NativeMethods.FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
                    NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                    NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, page, 0, 0, width, height, 0,
                        NativeMethods.FPDF_ANNOT | NativeMethods.FPDF_PRINTING);
                    NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                }
                finally
                {
                    bitmap.UnlockBits(bits);
                }
                return bitmap;
            }
            finally
            {
                NativeMethods.FPDF_ClosePage(page);
            }
        }

        public void Dispose()
        {
            if (_document != IntPtr.Zero)
            {
                NativeMethods.FPDF_CloseDocument(_document);
                _document = IntPtr.Zero;
            }
            if (_data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_data);
                _data = IntPtr.Zero;
            }
        }
    }
}
