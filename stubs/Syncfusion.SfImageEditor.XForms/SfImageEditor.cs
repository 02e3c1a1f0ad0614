// Stand-in for Syncfusion.SfImageEditor.XForms (not served here): holds the image it is given; Save() (the editor's save button) raises ImageSaving with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    /// <summary>The images an editor saved to the device because no ImageSaving handler cancelled it.</summary>
    public static class ImageEditorStandIn
    {
        public static List<byte[]> SavedImages { get; } = new List<byte[]>();
    }

    public class ImageSavingEventArgs : EventArgs
    {
        internal ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>The image being saved.</summary>
        public Stream Stream { get; }

        /// <summary>Set to true to keep the editor from saving the image to the device.</summary>
        public bool Cancel { get; set; }
    }

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), propertyChanged: OnSourceChanged);

        private byte[] image;

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool EnableZooming { get; set; }

        /// <summary>
        /// What the editor's save button does: raises ImageSaving with the image it holds and, unless a
        /// handler cancels, saves it to the device (ImageEditorStandIn.SavedImages).
        /// </summary>
        public void Save()
        {
            if (image == null)
            {
                throw new InvalidOperationException("The image editor holds no image to save.");
            }
            var args = new ImageSavingEventArgs(new MemoryStream(image, false));
            ImageSaving?.Invoke(this, args);
            if (!args.Cancel)
            {
                ImageEditorStandIn.SavedImages.Add((byte[])image.Clone());
            }
        }

        /// <summary>Reads the image once, when it is given, from a stream or a file source.</summary>
        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var editor = (SfImageEditor)bindable;
            editor.image = null;
            if (newValue is StreamImageSource streamSource)
            {
                using (var stream = streamSource.Stream(CancellationToken.None).GetAwaiter().GetResult())
                {
                    var buffer = new MemoryStream();
                    stream.CopyTo(buffer);
                    editor.image = buffer.ToArray();
                }
            }
            else if (newValue is FileImageSource fileSource)
            {
                editor.image = File.ReadAllBytes(fileSource.File);
            }
            else if (newValue != null)
            {
                throw new NotSupportedException("The image editor stand-in reads stream and file image sources only.");
            }
        }
    }
}
