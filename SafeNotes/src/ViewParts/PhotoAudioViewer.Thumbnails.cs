/*
 * Keeps the thumbnail carousel in step with the main image carousel by moving the thumbnails to
 * the image currently shown and recording that index.
 */
using Newtonsoft.Json;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Collections.Generic;
using Acr.UserDialogs;
using Plugin.AudioRecorder;
using SafeNotes.Services;
using SafeNotes.Views;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.Pickers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Point = System.Drawing.Point;

namespace SafeNotes.ViewParts
{
    public partial class PhotoAudioViewer : ContentView
    {
        private CarouselView mainImageouterCarousel, thumbnailOuterCarousel;
        /// <summary>
        /// Each thumbnail is paired with the id of its image, and its place in this list is its
        /// thumbnail carousel position.
        /// </summary>
        private readonly List<(string Foreign_Id, NoteImage Image)> thumbnails = new List<(string Foreign_Id, NoteImage Image)>();
        private int oldPosition;

        private void UpdateThumbnailIfCurrentPageIsActive(NoteImage noteImage)
        {
            var currentPage = mainImageouterCarousel?.CurrentItem as NoteImage;
            // The item is null when the main carousel is missing or its current item is not a
            // NoteImage, and then nothing moves.
            if (currentPage == null)
            {
                return;
            }

            if (currentPage.Id == noteImage.Id)
            {
                // FindIndex gives -1 when no thumbnail carries this id.
                this.thumbnailOuterCarousel.Position = thumbnails.FindIndex(b => b.Foreign_Id == noteImage.Id);
                oldPosition = thumbnails.FindIndex(b => b.Foreign_Id == noteImage.Id);
            }
        }
    }
}
