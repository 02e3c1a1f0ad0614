// Stand-in for Syncfusion.Pdf (not served here): pages, sections, templates and page fields, saved as a real PDF by PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new SizeF(595, 842);
    }

    public class PdfPageSettings
    {
        /// <summary>
        /// Margins are fixed at 40 points on every side, while the library's page settings let them
        /// be changed.
        /// </summary>
        internal const float Margin = 40;

        public SizeF Size { get; set; } = PdfPageSize.A4;
    }

    /// <summary>
    /// A document of sections of pages. Every page has 40 pt margins; its graphics start at the margin.
    /// The top template is drawn on every page at that same origin, the bottom one against the page's
    /// bottom edge.
    /// </summary>
    public class PdfDocument
    {
        private readonly List<PdfSection> sections = new List<PdfSection>();

        public PdfDocument()
        {
            Sections = new PdfSectionCollection(this);
            Pages = new PdfDocumentPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        public PdfSectionCollection Sections { get; }

        public PdfDocumentPageCollection Pages { get; }

        public PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();

        internal List<PdfPage> AllPages => sections.SelectMany(s => s.Pages.Items).ToList();

        internal PdfSection AddSection()
        {
            var section = new PdfSection(this);
            sections.Add(section);
            return section;
        }

        public void Save(Stream stream)
        {
            var pages = AllPages;
            var output = new PdfSharpCore.Pdf.PdfDocument();
            for (var i = 0; i < pages.Count; i++)
            {
                var page = pages[i];
                var target = output.AddPage();
                target.Width = XUnit.FromPoint(page.Size.Width);
                target.Height = XUnit.FromPoint(page.Size.Height);
                using (var g = XGraphics.FromPdfPage(target))
                {
                    var margin = PdfPageSettings.Margin;
                    page.Graphics.Render(g, margin, margin, i + 1, pages.Count);
                    Template.Top?.Graphics.Render(g, margin, margin, i + 1, pages.Count);
                    Template.Bottom?.Graphics.Render(g, margin, page.Size.Height - Template.Bottom.Bounds.Height, i + 1, pages.Count);
                }
            }
            output.Save(stream, false);
        }

        /// <summary>Ends the document: its pages are dropped.</summary>
        public void Close(bool completely)
        {
            // The completely argument is not read: either value only clears the sections.
            sections.Clear();
        }
    }

    public class PdfSectionCollection
    {
        private readonly PdfDocument document;

        internal PdfSectionCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfSection Add()
        {
            return document.AddSection();
        }
    }

    public class PdfSection
    {
        internal PdfSection(PdfDocument document)
        {
            Pages = new PdfSectionPageCollection(document);
        }

        public PdfSectionPageCollection Pages { get; }
    }

    public class PdfSectionPageCollection
    {
        private readonly PdfDocument document;

        internal PdfSectionPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        internal List<PdfPage> Items { get; } = new List<PdfPage>();

        /// <summary>Adds a page of the document's current page size.</summary>
        public PdfPage Add()
        {
            var page = new PdfPage(document.PageSettings.Size);
            Items.Add(page);
            return page;
        }
    }

    public class PdfDocumentPageCollection
    {
        private readonly PdfDocument document;

        internal PdfDocumentPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage this[int index] => document.AllPages[index];
    }

    public class PdfPage
    {
        internal PdfPage(SizeF size)
        {
            Size = size;
            var margin = PdfPageSettings.Margin;
            Graphics = new PdfGraphics(new SizeF(size.Width - 2 * margin, size.Height - 2 * margin));
        }

        internal SizeF Size { get; }

        public PdfGraphics Graphics { get; }

        public SizeF GetClientSize()
        {
            return Graphics.ClientSize;
        }
    }

    public class PdfDocumentTemplate
    {
        public PdfPageTemplateElement Top { get; set; }

        public PdfPageTemplateElement Bottom { get; set; }
    }

    /// <summary>Drawn on every page of the document it is the template of.</summary>
    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(RectangleF bounds)
        {
            Bounds = bounds;
            Graphics = new PdfGraphics(new SizeF(bounds.Width, bounds.Height));
        }

        public RectangleF Bounds { get; }

        public PdfGraphics Graphics { get; }
    }

    public abstract class PdfAutomaticField
    {
        internal abstract string Value(int pageNumber, int pageCount);
    }

    public class PdfPageNumberField : PdfAutomaticField
    {
        /// <summary>
        /// The font and brush are not read; the field only supplies its number to a
        /// PdfCompositeField, which draws with its own font and brush.
        /// </summary>
        public PdfPageNumberField(PdfFont font, PdfBrush brush)
        {
        }

        internal override string Value(int pageNumber, int pageCount) => pageNumber.ToString();
    }

    public class PdfPageCountField : PdfAutomaticField
    {
        public PdfPageCountField(PdfFont font, PdfBrush brush)
        {
        }

        internal override string Value(int pageNumber, int pageCount) => pageCount.ToString();
    }

    /// <summary>Text whose {0}, {1}... are the fields' values on the page it is drawn on.</summary>
    public class PdfCompositeField
    {
        private readonly PdfFont font;
        private readonly PdfBrush brush;
        private readonly PdfAutomaticField[] fields;

        public PdfCompositeField(PdfFont font, PdfBrush brush, string text, params PdfAutomaticField[] list)
        {
            this.font = font;
            this.brush = brush;
            Text = text;
            fields = list;
        }

        public string Text { get; set; }

        public RectangleF Bounds { get; set; }

        public void Draw(PdfGraphics graphics, PointF location)
        {
            var text = Text;
            graphics.AddOperation((g, page, count) =>
            {
                var values = fields.Select(f => (object)f.Value(page, count)).ToArray();
                var line = string.Format(text, values);
                g.DrawString(line, font.Font, brush.Brush, location.X, location.Y, XStringFormats.TopLeft);
            });
        }
    }
}
