/*
 * Shows a note image in the editor and, when the editor saves, stores the edited picture back into
 * the same NoteImage as base64, persists it through SqlHelper.Save and closes the popup.
 */
using System;
using System.IO;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using SafeNotes.Models;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views.Popups {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePopup : ContentView {
        private readonly NoteImage _image;
        /// <summary>
        /// Stays false unless the editor's save handler runs, so code reading it after the popup
        /// closes can tell a save from a plain close.
        /// </summary>
        public bool ImageSaved;

        public ImagePopup(NoteImage image) {
            {
                _image = image;
                // InitializeComponent must run before MyImage is used, since it creates the named
                // controls.
                InitializeComponent();

                // set image source
                byte[] bytes = Convert.FromBase64String(image.LazyDataImage);
                MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length);
                MyImage.Source = ImageSource.FromStream(() => ms);
            }
        }

        private void Button_OnClicked(object sender, EventArgs e) {
            PopupNavigation.Instance.PopAsync();
        }

        private void MyImage_OnImageSaving(object sender, ImageSavingEventArgs args) {
            // get bytes string
            string base64Image = Convert.ToBase64String(Utils.ReadFully(args.Stream));
            _image.DataImage = base64Image;

            //notify viewmodel of property change
            // so that the view can set the image
            OnPropertyChanged("DataImage");
            OnPropertyChanged("LazyDataImage");

            //save image
            SqlHelper.Save(_image,true);

            //dont save the image as a file
            args.Cancel = true;

            // Set before PopAsync so the flag is already true when the dismissal is observed.
            ImageSaved = true;

            PopupNavigation.Instance.PopAsync();
        }
    }
}
