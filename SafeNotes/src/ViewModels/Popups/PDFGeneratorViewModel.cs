/*
 * Backs a popup that turns the note held by the view model into an A4 PDF and records the saved
 * file's path on the note. The constructor takes the note, its open and completed checklist items
 * and its images, and seeds the export options from Settings. Bound options then steer CreatePDF,
 * which the create command runs while IsBusy is set. CreatePDF lays content out top to bottom with
 * a running y offset, calling CheckAvailableSpace before headings, list entries and images so it
 * can start a new page and reset y. After the body it attaches the optional logo header and the
 * page-number footer, writes the bytes to app data and closes the popup.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using SafeNotes.Resources;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    [Preserve(AllMembers = true)]
    public class PDFGeneratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Vertical offset where body content begins on a page when the logo header is shown; both
        /// CreatePDF and CheckAvailableSpace start y here, or at 0 when HideLogo is set.
        /// </summary>
        private readonly int initialSpaceForLogo = 25;
        private bool isProVersion;
        private bool pdfGenerated;
        private bool exportText = true;
        private bool showCheckBoxes = true;
        private bool exportImages;
        private bool hideLogo;
        /// <summary>
        /// Point size of body text; titles and section headings use FontSize + 4 in bold, so the
        /// default 20 gives 24-point headings. The constructor overwrites it from Settings.
        /// </summary>
        private int fontSize = 20;
        private Command createPDFCommand;
        private Command closeCommand;
        private Note note;

        public bool IsProVersion
        {
            set
            {
                // Each setter in this class returns early on an unchanged value, so
                // PropertyChanged fires only on real changes.
                if (isProVersion == value) return;
                isProVersion = value;
                OnPropertyChanged();
            }
            get => isProVersion;
        }

        public bool PdfGenerated
        {
            set
            {
                if (pdfGenerated == value) return;
                pdfGenerated = value;
                OnPropertyChanged();
            }
            get => pdfGenerated;
        }

        public bool ExportText
        {
            set
            {
                if (exportText == value) return;
                exportText = value;
                OnPropertyChanged();
            }
            get => exportText;
        }

        public bool ShowCheckBoxes
        {
            set
            {
                if (showCheckBoxes == value) return;
                showCheckBoxes = value;
                OnPropertyChanged();
            }
            get => showCheckBoxes;
        }

        public bool ExportImages
        {
            set
            {
                if (exportImages == value) return;
                exportImages = value;
                OnPropertyChanged();
            }
            get => exportImages;
        }

        public bool HideLogo
        {
            set
            {
                if (hideLogo == value) return;
                hideLogo = value;
                OnPropertyChanged();
            }
            get => hideLogo;
        }

        public int FontSize
        {
            set
            {
                if (fontSize == value) return;
                fontSize = value;
                OnPropertyChanged();
            }
            get => fontSize;
        }

        public Command CreatePDFCommand
        {
            set
            {
                if (Equals(createPDFCommand, value)) return;
                createPDFCommand = value;
                OnPropertyChanged();
            }
            get => createPDFCommand;
        }

        public Command CloseCommand
        {
            set
            {
                if (Equals(closeCommand, value)) return;
                closeCommand = value;
                OnPropertyChanged();
            }
            get => closeCommand;
        }

        public Note Note
        {
            set
            {
                if (Equals(note, value)) return;
                note = value;
                OnPropertyChanged();
            }
            get => note;
        }

        /// <summary>
        /// Handed in by the caller and only read here during export: open items, completed items,
        /// and images stored as base64 text.
        /// </summary>
        public ObservableRangeCollection<NoteItem> NoteItems { get; }
        public ObservableRangeCollection<NoteItem> NoteItemsCompleted { get; }
        public ObservableRangeCollection<NoteImage> NoteImages { get; }

        public PDFGeneratorViewModel(Note note, ObservableRangeCollection<NoteItem> noteItems, ObservableRangeCollection<NoteItem> noteItemsCompleted, ObservableRangeCollection<NoteImage> noteImages)
        {
            // The pro flag comes from the no-ads purchase and also decides whether images are
            // exported by default.
            IsProVersion = Settings.HasBoughtNoAdsInAppProduct;
            Note = note;
            NoteItems = noteItems;
            NoteItemsCompleted = noteItemsCompleted;
            NoteImages = noteImages;
            // Restores the last size used for a PDF; CreatePDF writes FontSize back to Settings
            // when it starts.
            FontSize = Settings.FontSizeForPDF;
            ExportImages = IsProVersion;

            // The create command is disabled while IsBusy is true, so a second tap cannot start an
            // overlapping export. A failed export hides the loading overlay and keeps the previous
            // PDF.
            CreatePDFCommand = new Command(async () =>
            {
                IsBusy = true;
                try
                {
                    await CreatePDF();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert(AppResources.Cannot_execute_the_action_right_now_);
                }
                // Reached after both success and the caught failure, so the command becomes
                // available again either way.
                IsBusy = false;
            }, () => !IsBusy);

            CloseCommand = new Command(async () => await Close());
        }

        public override void OnResetProperty()
        {
            base.OnResetProperty();
            // Re-evaluates the create command's !IsBusy predicate so bound controls pick up the
            // current busy state.
            CreatePDFCommand.ChangeCanExecute();
        }

        internal void CheckFontSize()
        {
            // Any value outside 6 to 40 falls back to 20: for example 3 or 55 both become 20,
            // while 6 and 40 are kept.
            if (FontSize < 6 || FontSize > 40)
                FontSize = 20;
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private async Task CreatePDF()
        {
            UserDialogs.Instance.ShowLoading("Generating PDF...");

            // Persisted before any layout work, so the chosen size is kept even if the export
            // later fails.
            Settings.FontSizeForPDF = FontSize;

            //Create a new PDF document.
            PdfDocument document = new PdfDocument();
            document.PageSettings.Size = PdfPageSize.A4;

            PdfSection section = document.Sections.Add();
            PdfPage page = section.Pages.Add();

            PdfGraphics graphics = page.Graphics;

            PdfFont fontForTitle = new PdfStandardFont(PdfFontFamily.Helvetica, FontSize + 4, PdfFontStyle.Bold);
            PdfFont fontStandard = new PdfStandardFont(PdfFontFamily.Helvetica, FontSize);

            // y is the running top edge for the next element on the current page; every drawn
            // block advances it by its measured height plus a 10-point gap.
            int y = HideLogo ? 0 : initialSpaceForLogo;

            if (ExportText)
            {
                if (Note.IsSingleText)
                {
                    if (!string.IsNullOrEmpty(Note.Title))
                    {
                        // Measuring with the page width as the limit gives the wrapped height, so
                        // the rectangle below holds a title spread over several lines.
                        SizeF textSize = fontForTitle.MeasureString(Note.Title, graphics.ClientSize.Width);
                        graphics.DrawString(Note.Title, fontForTitle, PdfBrushes.Black, new RectangleF(0, y, graphics.ClientSize.Width, textSize.Height));
                        y += (int)textSize.Height + 10;
                    }

                    if (!string.IsNullOrEmpty(Note.Text))
                    {
                        SizeF textSize = fontStandard.MeasureString(Note.Text, graphics.ClientSize.Width);
                        graphics.DrawString(Note.Text, fontStandard, PdfBrushes.Black, new RectangleF(0, y, graphics.ClientSize.Width, textSize.Height));
                        y += (int)textSize.Height + 10;
                    }
                }
                else
                {
                    // The icon font is loaded from an embedded resource at the heading size,
                    // FontSize + 4, and is used only for the checkbox glyphs.
                    PdfFont fontAwesomeFont = new PdfTrueTypeFont(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(MyController.FontAwesomePath), FontSize + 4);

                    if (!string.IsNullOrEmpty(Note.Title))
                    {
                        SizeF textSize = fontForTitle.MeasureString(Note.Title, graphics.ClientSize.Width);
                        graphics.DrawString(Note.Title, fontForTitle, PdfBrushes.Black, new RectangleF(0, y, graphics.ClientSize.Width, textSize.Height));
                        y += (int)textSize.Height + 10;
                    }

                    // startOfText is the left indent for item text: 0 without checkboxes,
                    // otherwise the width of one icon glyph plus 10, so text starts clear of the
                    // box drawn at x = 0.
                    int startOfText = 0;
                    if (ShowCheckBoxes)
                    {
                        SizeF measure =  fontAwesomeFont.MeasureString("\uf111");
                        startOfText = startOfText + ((int)measure.Width + 10);
                    }

                    if (NoteItems.Any())
                    {
                        SizeF textSize = fontForTitle.MeasureString(AppResources.ToDo + ":");
                        // Moves to a fresh page when the heading would cross the bottom of the
                        // printable area.
                        CheckAvailableSpace(textSize, ref graphics, section, ref page, ref y);

                        graphics.DrawString(AppResources.ToDo + ":", fontForTitle, PdfBrushes.Black, new PointF(0, y));
                        y += (int)textSize.Height + 10;

                        foreach (var item in NoteItems)
                        {
                            // Items are measured against the width left after the indent, so the
                            // wrapped height matches the rectangle the text is drawn into.
                            textSize = fontStandard.MeasureString(item.Text, graphics.ClientSize.Width - startOfText);
                            CheckAvailableSpace(textSize, ref graphics, section, ref page, ref y);

                            if (ShowCheckBoxes)
                            {
                                // The box is drawn at the item's top-left corner; completed items
                                // further down get the checked variant.
                                graphics.DrawString(FontAwesomeIcons.Square, fontAwesomeFont, PdfBrushes.Black,
                                    new PointF(0, y));
                            }

                            graphics.DrawString(item.Text, fontStandard, PdfBrushes.Black, new RectangleF(startOfText, y, graphics.ClientSize.Width - startOfText, textSize.Height));
                            y += (int)textSize.Height + 10;
                        }
                    }

                    if (NoteItemsCompleted.Any())
                    {
                        SizeF textSize = fontForTitle.MeasureString(AppResources.Done + ":");
                        CheckAvailableSpace(textSize, ref graphics, section, ref page, ref y);

                        graphics.DrawString(AppResources.Done + ":", fontForTitle, PdfBrushes.Black, new PointF(0, y));
                        y += (int)textSize.Height + 10;

                        foreach (var item in NoteItemsCompleted)
                        {
                            textSize = fontStandard.MeasureString(item.Text, graphics.ClientSize.Width - startOfText);
                            CheckAvailableSpace(textSize, ref graphics, section, ref page, ref y);

                            if (ShowCheckBoxes)
                            {
                                graphics.DrawString(FontAwesomeIcons.SquareCheck, fontAwesomeFont, PdfBrushes.Black,
                                    new PointF(0, y));
                            }

                            graphics.DrawString(item.Text, fontStandard, PdfBrushes.Black, new RectangleF(startOfText, y, graphics.ClientSize.Width - startOfText, textSize.Height));
                            y += (int)textSize.Height + 10;
                        }
                    }
                }
            }

            if (ExportImages && NoteImages.Any())
            {
                foreach (var noteImage in NoteImages)
                {
                    // Each image's base64 text is decoded to bytes and wrapped in a stream for the
                    // PDF library.
                    PdfImage image = PdfImage.FromStream(Utils.BytesToStream(Convert.FromBase64String(noteImage.DataImage)));

                    SizeF size = new SizeF();

                    float pagewidth = graphics.ClientSize.Width;
                    // Wider images are scaled to the page width keeping their aspect ratio: a 1000
                    // by 600 image on a 500-wide page gives ratio 2 and is drawn 500 by 300;
                    // narrower images keep their own size.
                    if (image.Width > pagewidth)
                    {
                        float ratio = image.Width / pagewidth;
                        size.Width = pagewidth;
                        size.Height = image.Height / ratio;
                    }
                    else
                    {
                        size.Width = image.Width;
                        size.Height = image.Height;
                    }

                    // The page-break check uses the scaled size, not the image's own dimensions.
                    CheckAvailableSpace(size, ref graphics, section, ref page, ref y);
                    graphics.DrawImage(image, new PointF(0, y), size);
                    y += (int)size.Height + 10;
                }
            }

            //Create template for Header.
            float width = document.Pages[0].GetClientSize().Width;
            // One 50-point-high band, as wide as the first page's client area, serves as bounds
            // for both the header and the footer template.
            RectangleF bounds = new RectangleF(0, 0, width, 50);

            if (!HideLogo)
            {
                PdfPageTemplateElement headerTemplate = new PdfPageTemplateElement(bounds);

                PdfImage img = PdfImage.FromStream(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("SafeNotes.Images.icon.png"));

                // Draws the embedded app icon at 20 by 20 in the header's top-left corner; as a
                // document template it repeats on every page.
                headerTemplate.Graphics.DrawImage(img, 0, 0, 20, 20);

                //Add template to document.
                document.Template.Top = headerTemplate;
            }

            PdfPageTemplateElement footerTemplate = new PdfPageTemplateElement(bounds);
            //Create page number field.
            PdfPageNumberField pageNumber = new PdfPageNumberField(new PdfStandardFont(PdfFontFamily.Helvetica, 12), new PdfSolidBrush(Syncfusion.Drawing.Color.Black));
            //Create page count field.
            PdfPageCountField count = new PdfPageCountField(new PdfStandardFont(PdfFontFamily.Helvetica, 12), new PdfSolidBrush(Syncfusion.Drawing.Color.Black));

            //Add page number field and page count field to combine as composite field and add it to template

            PdfCompositeField compositeField = new PdfCompositeField(new PdfStandardFont(PdfFontFamily.Helvetica, 12), new PdfSolidBrush(Syncfusion.Drawing.Color.Black), "{0}/{1} - Generated with Safe Notes", pageNumber, count);

            // The composite text is measured in the same 12-point Helvetica, and the field is
            // drawn at half the band width minus half that text width, 30 points down the band, to
            // center it horizontally.
            SizeF footerTextSize = new PdfStandardFont(PdfFontFamily.Helvetica, 12).MeasureString(compositeField.Text);
            compositeField.Bounds = footerTemplate.Bounds;
            compositeField.Draw(footerTemplate.Graphics,new PointF(bounds.Width / 2 - (footerTextSize.Width / 2), 30));

            //Add template to bottom of the document
            document.Template.Bottom = footerTemplate;

            //Saving the PDF to the MemoryStream
            MemoryStream stream = new MemoryStream();
            document.Save(stream);

            //Close the document.
            document.Close(true);

            // The current tick count makes each export's file name distinct within app data.
            var pdfPath = Path.Combine(FileSystem.AppDataDirectory, $"SafeNotes_PDF_{DateTime.Now.Ticks}.pdf");

            // Save leaves the position at the end of the stream; rewinding lets ReadFully copy the
            // whole PDF from the start.
            stream.Position = 0;

            byte[] byteArray = Utils.ReadFully(stream);

            File.WriteAllBytes(pdfPath, byteArray);

            // Each export gets a new file name, so the previous file for this note is removed once
            // the new one is written, to avoid leaving orphaned PDFs behind.
            if (!string.IsNullOrEmpty(Note.PdfLocation) && File.Exists(Note.PdfLocation))
            {
                File.Delete(Note.PdfLocation);
            }

            // The note now points at the new file, and PdfGenerated announces success through a
            // property change before the popup closes.
            Note.PdfLocation = pdfPath;

            UserDialogs.Instance.HideLoading();

            PdfGenerated = true;

            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Starts a new page when an element of the given size would run past the bottom of the
        /// current page's client area, handing the new graphics, page and y back through ref. A
        /// single page is added per call, and y returns to the same top offset the first page used.
        /// Example: with a client height of 780 and y at 760, a 30-high item gives 790 &gt; 780, so
        /// it moves to a new page at y 25.
        /// </summary>
        private void CheckAvailableSpace(SizeF size, ref PdfGraphics graphics, PdfSection section, ref PdfPage page, ref int y)
        {
            if (size.Height + y > graphics.ClientSize.Height)
            {
                page = section.Pages.Add();
                graphics = page.Graphics;
                y = HideLogo ? 0 : initialSpaceForLogo;
            }
        }
    }
}
