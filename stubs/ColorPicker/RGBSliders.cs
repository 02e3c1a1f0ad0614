// Stand-in for ColorPicker.RGBSliders (not served here): red, green, blue and alpha sliders (0-255) that make SelectedColor and follow it.
using System;
using Xamarin.Forms;

namespace ColorPicker
{
    public class RGBSliders : ContentView
    {
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(RGBSliders), Color.White,
                propertyChanged: (b, o, n) => ((RGBSliders)b).ShowColor((Color)n));

        public static readonly BindableProperty ShowAlphaSliderProperty =
            BindableProperty.Create(nameof(ShowAlphaSlider), typeof(bool), typeof(RGBSliders), true,
                propertyChanged: (b, o, n) => ((RGBSliders)b).alpha.IsVisible = (bool)n);

        private readonly Slider red = NewSlider();
        private readonly Slider green = NewSlider();
        private readonly Slider blue = NewSlider();
        private readonly Slider alpha = NewSlider();
        private bool updating;

        public RGBSliders()
        {
            Content = new StackLayout { Children = { red, green, blue, alpha } };
            ShowColor(SelectedColor);
            foreach (var slider in new[] { red, green, blue, alpha })
            {
                slider.ValueChanged += (s, e) => TakeColorFromSliders();
            }
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public bool ShowAlphaSlider
        {
            get => (bool)GetValue(ShowAlphaSliderProperty);
            set => SetValue(ShowAlphaSliderProperty, value);
        }

        private static Slider NewSlider()
        {
            return new Slider { Maximum = 255, Minimum = 0 };
        }

        private void ShowColor(Color color)
        {
            if (updating)
            {
                return;
            }

            updating = true;
            red.Value = Math.Round(color.R * 255);
            green.Value = Math.Round(color.G * 255);
            blue.Value = Math.Round(color.B * 255);
            alpha.Value = Math.Round(color.A * 255);
            updating = false;
        }

        private void TakeColorFromSliders()
        {
            if (updating)
            {
                return;
            }

            updating = true;
            SelectedColor = Color.FromRgba((int)Math.Round(red.Value), (int)Math.Round(green.Value), (int)Math.Round(blue.Value), (int)Math.Round(alpha.Value));
            updating = false;
        }
    }
}
