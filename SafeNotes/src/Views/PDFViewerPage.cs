using SafeNotes.Resources;
using SafeNotes.ViewModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;

namespace SafeNotes.Views
{
    /// <summary>
    /// Shows a note's PDF; Save writes the viewed document back to its file.
    /// </summary>
    internal class PDFViewerPage : BasePage
    {
        public PDFViewerPage(PDFViewerViewModel context) : base(context)
        {
            var viewer = new SfPdfViewer();
            viewer.SetBinding(SfPdfViewer.InputFileStreamProperty, nameof(PDFViewerViewModel.PdfDocumentStream));
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.Save, Command = new Command(() => context.SavePDF(viewer.SaveDocument())) });
            Content = viewer;
        }
    }
}
