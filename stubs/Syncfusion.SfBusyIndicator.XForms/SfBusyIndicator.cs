// Stand-in for Syncfusion.SfBusyIndicator.XForms (not served here): a view that holds its settings and busy state; it animates nothing.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes
    {
        LinearMaterial
    }

    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false);

        public static readonly BindableProperty ViewBoxHeightProperty =
            BindableProperty.Create(nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 0d);

        public static readonly BindableProperty ViewBoxWidthProperty =
            BindableProperty.Create(nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 0d);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default);

        /// <summary>
        /// The value is only stored, and neither state draws anything, while the real indicator
        /// shows its animation only while busy.
        /// </summary>
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public AnimationTypes AnimationType { get; set; }

        public double ViewBoxHeight
        {
            get => (double)GetValue(ViewBoxHeightProperty);
            set => SetValue(ViewBoxHeightProperty, value);
        }

        public double ViewBoxWidth
        {
            get => (double)GetValue(ViewBoxWidthProperty);
            set => SetValue(ViewBoxWidthProperty, value);
        }

        /// <summary>Seconds one round of the animation takes.</summary>
        public double Duration { get; set; }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }
}
