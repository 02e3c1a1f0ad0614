/*
 * Hosts the note editing page and keeps the view model's editor height equal to the page height
 * minus the space taken by the other views. Page resizes, child view size or visibility changes,
 * and ad loads or failures all recompute that height. Each result goes to
 * NoteViewModel.SetEditorHeight, but only when the binding context is a NoteViewModel. The ad's
 * open and close events set MyController.ControlledMinimization. The remaining public methods pass
 * scroll, layout, slider and animation requests on to child controls.
 */
using SafeNotes.Controls;
using SafeNotes.Helpers;
using SafeNotes.Interfaces;
using SafeNotes.Models;
using SafeNotes.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotePage : BasePage, INotePage
    {
        public NotePage(IBaseViewModel context) : base(context)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base handler runs first, and then the editor height is updated.
        /// </summary>
        public override void BasePage_SizeChanged(object sender, EventArgs e)
        {
            base.BasePage_SizeChanged(sender, e);
            (this.BindingContext as NoteViewModel)?.SetEditorHeight(GetEditorViewHeight());
        }

        /// <summary>
        /// Adds up the heights of the listed views that are visible and have been laid out
        /// (Xamarin.Forms reports -1 before layout), then subtracts the sum from the page height.
        /// For example, an 800 page with a 50 title, a 60 footer and the other views hidden gives
        /// 690.
        /// </summary>
        double GetEditorViewHeight()
        {
            double totalHeightOfTopViews = 0;
            if (this.mtAdView.Height != -1 && this.mtAdView.IsVisible)
                totalHeightOfTopViews += this.mtAdView.Height;
            if (this.TitleEntry.Height != -1 && this.TitleEntry.IsVisible)
                totalHeightOfTopViews += this.TitleEntry.Height;
            if (this.PhotoAudioViewer.Height != -1 && this.PhotoAudioViewer.IsVisible)
                totalHeightOfTopViews += this.PhotoAudioViewer.Height;
            if (this.TagView.Height != -1 && this.TagView.IsVisible)
                totalHeightOfTopViews += this.TagView.Height;
            if (this.AudioView.Height != -1 && this.AudioView.IsVisible)
                totalHeightOfTopViews += this.AudioView.Height;
            if (this.ColorView.Height != -1 && this.ColorView.IsVisible)
                totalHeightOfTopViews += this.ColorView.Height;
            if (this.FooterView.Height != -1 && this.FooterView.IsVisible)
                totalHeightOfTopViews += this.FooterView.Height;

            return this.Height - totalHeightOfTopViews;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Plays the same rise animation on the add button as StartAnimation does.
            AnimationManager.AnimateToUp(this.AddToDoItemButton, AnimationManager.AnimationSpeed);
        }

        private void MtAdView_AdsClosed(object sender, EventArgs e)
        {
            // Set back to false when the ad closes, after the AdsOpened handler set it to true.
            MyController.ControlledMinimization = false;
        }

        private void MtAdView_AdsOpened(object sender, EventArgs e)
        {
            MyController.ControlledMinimization = true;
        }

        /// <summary>
        /// Unsubscribes the ad open and close handlers when the page is finalized.
        /// </summary>
        ~NotePage()
        {
            mtAdView.AdsOpened -= MtAdView_AdsOpened;
            mtAdView.AdsClosed -= MtAdView_AdsClosed;
        }

        public void ResizeExpander()
        {
            PhotoAudioViewer.ForceExpanderUpdate();
        }

        public void ResizeCompleteItemsExpander()
        {
            // Lays out both task lists again before the expander is updated, so it can use their
            // new sizes.
            this.CompletedTaskView.ForceLayout();
            this.UnCompletedTaskView.ForceLayout();
            PhotoAudioViewer.ForceExpanderUpdate();
        }

        public void ScrollCompletedItemListToEnd(int count)
        {
            this.CompletedTaskView.ScrollLIstView(count);
        }

        public void ScrollCompletedItemListTo(Xamarin.Forms.Element item)
        {
            this.CompletedTaskView.ScrollScrollView(item);
        }

        public void ScrollUnCompletedItemListToEnd(int count)
        {
            this.UnCompletedTaskView.ScrollLIstView(count);
        }

        public void ScrollUnCompletedItemListToItem(NoteItem item)
        {
            this.UnCompletedTaskView.ScrollLIstViewToItem(item);
        }

        public void SetSliderMax(double sliderMaximumValue)
        {
            this.PhotoAudioViewer.SetSliderMax(sliderMaximumValue);
        }

        public void StartAnimation()
        {
            AnimationManager.AnimateToUp(this.AddToDoItemButton, AnimationManager.AnimationSpeed);
        }

        void ViewSizeChanged(object sender, System.EventArgs e)
        {
            (this.BindingContext as NoteViewModel)?.SetEditorHeight(GetEditorViewHeight());
        }

        void View_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Visibility and height are the only properties GetEditorViewHeight reads, so other
            // property changes are ignored.
            if (e.PropertyName == "IsVisible" || e.PropertyName == "Height")
                (this.BindingContext as NoteViewModel)?.SetEditorHeight(GetEditorViewHeight());
        }

        /// <summary>
        /// A failed ad load can change the ad view's height or visibility, so the editor height is
        /// recomputed.
        /// </summary>
        private void MtAdView_AdsFailedToLoad(object sender, MarcTron.Plugin.Extra.MTEventArgs e)
        {
            (this.BindingContext as NoteViewModel)?.SetEditorHeight(GetEditorViewHeight());
        }

        private void MtAdView_AdsLoaded(object sender, System.EventArgs e)
        {
            (this.BindingContext as NoteViewModel)?.SetEditorHeight(GetEditorViewHeight());
        }
    }
}
