using Xamarin.Forms.Internals;
using System.IO;
using SafeNotes.Models;
using SafeNotes.Helpers;

namespace SafeNotes.ViewModels
{
    /// <summary>
    /// View model for showing and saving a note's PDF attachment in place at note.PdfLocation.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class PDFViewerViewModel : BaseViewModel
    {
        private readonly string _location;

        private System.IO.Stream m_pdfDocumentStream;

        public System.IO.Stream PdfDocumentStream
        {
            get => m_pdfDocumentStream; set
            {
                if (m_pdfDocumentStream == value)
                    return;
                m_pdfDocumentStream = value;
                OnPropertyChanged(nameof(PdfDocumentStream));
            }
        }

        public PDFViewerViewModel(Note note)
        {
            // The document is read into memory, so the file stays free for SavePDF to overwrite
            // (an open file stream would lock it while the page is shown).
            PdfDocumentStream = new MemoryStream(File.ReadAllBytes(note.PdfLocation));
            _location = note.PdfLocation;
        }

        internal void SavePDF(Stream stream)
        {
            // Rewinds the stream so the whole document is written, not just the part after the
            // current position. The original file is then overwritten.
            stream.Position = 0;
            var bytes = Utils.ReadFully(stream);
            File.WriteAllBytes(_location, bytes);
        }
    }
}
