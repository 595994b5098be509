// Replacement for the PdfiumViewer library: prints a PdfDocument one PDF page to a printed page.
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace PdfiumViewer
{
    internal class PdfPrintDocument : PrintDocument
    {
        private const float RenderDpi = 200;
        private readonly PdfDocument _document;
        private int _page;

        public PdfPrintDocument(PdfDocument document)
        {
            _document = document;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            _page = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // Page graphics are in hundredths of an inch and start at the printable area's corner. A
            // printer that reports no printable area, as CUPS does under Mono, prints the whole page.
            var printable = e.PageSettings.PrintableArea;
            var area = printable.IsEmpty ? e.PageBounds : new RectangleF(0, 0, printable.Width, printable.Height);
            using (var image = _document.RenderPage(_page, RenderDpi))
            {
                var scale = Math.Min(area.Width / image.Width, area.Height / image.Height);
                var width = image.Width * scale;
                var height = image.Height * scale;
                e.Graphics.DrawImage(image, area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
            }
            _page++;
            e.HasMorePages = _page < _document.PageCount;
        }
    }
}
