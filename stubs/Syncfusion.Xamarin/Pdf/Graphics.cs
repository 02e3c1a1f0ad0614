// Stand-in for Syncfusion.Pdf.Graphics (not served here): drawing is recorded and PdfSharpCore renders it when the document is saved.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }

    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1
    }

    public abstract class PdfFont
    {
        private static readonly XGraphics Measurer = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal PdfFont(string family, float size, PdfFontStyle style)
        {
            FontStore.Install();
            Font = new XFont(family, size, style == PdfFontStyle.Bold ? XFontStyle.Bold : XFontStyle.Regular, new XPdfFontOptions(PdfSharpCore.Pdf.PdfFontEncoding.Unicode));
            LineHeight = (float)Font.GetHeight();
        }

        internal XFont Font { get; }

        internal float LineHeight { get; }

        /// <summary>Size of the text on one line per line break, without wrapping.</summary>
        public SizeF MeasureString(string text)
        {
            return Measure(Lines(text, 0));
        }

        /// <summary>Size of the text wrapped at word boundaries to the given width.</summary>
        public SizeF MeasureString(string text, float width)
        {
            return Measure(Lines(text, width));
        }

        internal float Width(string text)
        {
            lock (Measurer)
            {
                return text.Length == 0 ? 0 : (float)Measurer.MeasureString(text, Font).Width;
            }
        }

        /// <summary>The lines the text is drawn as: split at line breaks and, when width is above 0, wrapped to it.</summary>
        internal List<string> Lines(string text, float width)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            var lines = new List<string>();
            if (text.Length == 0)
            {
                return lines;
            }
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (width <= 0)
                {
                    lines.Add(paragraph);
                    continue;
                }
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(candidate) > width)
                    {
                        lines.Add(line);
                        candidate = word;
                    }
                    while (candidate.Length > 1 && Width(candidate) > width)
                    {
                        var n = candidate.Length - 1;
                        while (n > 1 && Width(candidate.Substring(0, n)) > width)
                        {
                            n--;
                        }
                        if (n > 1 && char.IsHighSurrogate(candidate[n - 1]))
                        {
                            n--;
                        }
                        lines.Add(candidate.Substring(0, n));
                        candidate = candidate.Substring(n);
                    }
                    line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }

        private SizeF Measure(List<string> lines)
        {
            float widest = 0;
            foreach (var line in lines)
            {
                widest = Math.Max(widest, Width(line));
            }
            return new SizeF(widest, lines.Count * LineHeight);
        }
    }

    public class PdfStandardFont : PdfFont
    {
        /// <summary>
        /// The family argument is not read; every standard font is Helvetica, drawn with DejaVu
        /// Sans and embedded rather than as the PDF's built-in Helvetica.
        /// </summary>
        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style = PdfFontStyle.Regular)
            : base(FontStore.Helvetica, size, style)
        {
        }
    }

    public class PdfTrueTypeFont : PdfFont
    {
        public PdfTrueTypeFont(Stream fontStream, float size)
            : base(FontStore.Register(fontStream), size, PdfFontStyle.Regular)
        {
        }
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush Brush { get; }
    }

    public class PdfSolidBrush : PdfBrush
    {
        private readonly XSolidBrush brush;

        public PdfSolidBrush(Color color)
        {
            brush = new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));
        }

        internal override XBrush Brush => brush;
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfSolidBrush(Color.Black);
    }

    public class PdfImage
    {
        private readonly byte[] bytes;
        private XImage image;

        private PdfImage(byte[] bytes)
        {
            this.bytes = bytes;
            using (var probe = XImage.FromStream(() => new MemoryStream(bytes)))
            {
                Width = probe.PixelWidth;
                Height = probe.PixelHeight;
            }
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; }

        /// <summary>Reads a PNG or JPEG image; the stream is read to its end.</summary>
        public static PdfImage FromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return new PdfImage(buffer.ToArray());
        }

        internal XImage Image => image ?? (image = XImage.FromStream(() => new MemoryStream(bytes)));
    }

    /// <summary>
    /// A page's or template's drawing surface. What is drawn is kept in order and rendered, with the page
    /// number and page count known, when the document is saved.
    /// </summary>
    public class PdfGraphics
    {
        private readonly List<Action<XGraphics, int, int>> operations = new List<Action<XGraphics, int, int>>();

        internal PdfGraphics(SizeF clientSize)
        {
            ClientSize = clientSize;
        }

        public SizeF ClientSize { get; }

        /// <summary>Draws the text wrapped to the rectangle's width; lines below its height (when above 0) are left out.</summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle)
        {
            var lines = font.Lines(s, layoutRectangle.Width);
            for (var i = 0; i < lines.Count; i++)
            {
                var top = i * font.LineHeight;
                if (layoutRectangle.Height > 0 && top + font.LineHeight > layoutRectangle.Height + 0.5f)
                {
                    break;
                }
                AddText(lines[i], font, brush, layoutRectangle.X, layoutRectangle.Y + top);
            }
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            var lines = font.Lines(s, 0);
            for (var i = 0; i < lines.Count; i++)
            {
                AddText(lines[i], font, brush, point.X, point.Y + i * font.LineHeight);
            }
        }

        public void DrawImage(PdfImage image, PointF point, SizeF size)
        {
            DrawImage(image, point.X, point.Y, size.Width, size.Height);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            AddOperation((g, page, count) => g.DrawImage(image.Image, x, y, width, height));
        }

        internal void AddText(string line, PdfFont font, PdfBrush brush, float x, float y)
        {
            if (line.Length > 0)
            {
                AddOperation((g, page, count) => g.DrawString(line, font.Font, brush.Brush, x, y, XStringFormats.TopLeft));
            }
        }

        internal void AddOperation(Action<XGraphics, int, int> operation)
        {
            operations.Add(operation);
        }

        internal void Render(XGraphics target, double left, double top, int pageNumber, int pageCount)
        {
            var state = target.Save();
            target.TranslateTransform(left, top);
            foreach (var operation in operations)
            {
                operation(target, pageNumber, pageCount);
            }
            target.Restore(state);
        }
    }
}
