// Stand-in for Syncfusion.SfPdfViewer.XForms (not served here): holds the document it is given, counts its pages with PdfSharpCore, hands it back.
using System.IO;
using PdfSharpCore.Pdf.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), propertyChanged: OnInputFileStreamChanged);

        private byte[] document;

        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }

        public int PageCount { get; private set; }

        /// <summary>The loaded document as it is now (nothing in it can be changed here), or null when none is loaded.</summary>
        public Stream SaveDocument()
        {
            return document == null ? null : new MemoryStream(document);
        }

        private static void OnInputFileStreamChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewer = (SfPdfViewer)bindable;
            viewer.document = null;
            viewer.PageCount = 0;
            if (newValue is Stream stream)
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                var bytes = buffer.ToArray();
                using (var pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.InformationOnly))
                {
                    viewer.PageCount = pdf.PageCount;
                }
                viewer.document = bytes;
            }
        }
    }
}
