/*
 * Shows a small popup view whose text and image come from a view model chosen by a page string;
 * the view passes that string to InfoViewModel, which fills two notifying properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SafeNotes.Models;
using SafeNotes.Services;
using SafeNotes.ViewModels;
namespace SafeNotes.Views.Popups{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoView : ContentView{
			public InfoView(string tipo){
				InitializeComponent();
				this.BindingContext = new InfoViewModel(tipo);
			}
	}

	public class InfoViewModel:BaseViewModel{
    public string Testo{
        get => testo;
        set{
            // Ordinal equality skips notification when the value is unchanged, so bindings refresh
            // only on real changes.
            if (string.Equals(testo, value, StringComparison.Ordinal))
                return;

            testo = value;
            OnPropertyChanged(nameof(Testo));
        }
    }
    public string Img{
        get => img;
        set{
            if (string.Equals(img, value, StringComparison.Ordinal))
                return;
            img = value;
            OnPropertyChanged(nameof(Img));
        }
    }
    string testo,img;
    public InfoViewModel(string page){
        // Only an exact, case-sensitive "Backup" sets values; any other string, or null, leaves
        // Testo and Img null.
        if(page=="Backup"){
            Testo="Backup";
            Img="locka.png";
        }
    }
	}
}
