using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.ViewModels.Popups
{
    /// <summary>
    /// The custom colour popup: the caller reads SelectedColor when IsSaved is set.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ColorPickerViewModel
    {
        public Color SelectedColor { get; set; }
        public bool IsSaved;

        public Command CloseCommand { get; set; }
        public Command SaveCommand { get; set; }

        public ColorPickerViewModel(Color color)
        {
            // The picker has no alpha slider, so the colour starts opaque.
            SelectedColor = color == Color.Default ? Color.White : new Color(color.R, color.G, color.B);
            CloseCommand = new Command(async () => await Close());
            SaveCommand = new Command(async () =>
            {
                IsSaved = true;
                await Close();
            });
        }

        async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
