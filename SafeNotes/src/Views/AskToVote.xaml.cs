/*
 * Prompt view shown as a popup; every button closes the topmost popup, "yes" calls
 * Logic.OpenRatingUrl only with internet access, otherwise alerts, and "don't ask" sets
 * Settings.HasVoted.
 */
using System;
using Rg.Plugins.Popup.Services;
using SafeNotes.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AskToVote : ContentView {
    public AskToVote() {
      InitializeComponent();
      if (Device.RuntimePlatform == Device.iOS)
      {
        UnlimitedOffer.IsVisible = false;
      }
    }

    private void ButtonYes_OnClicked(object sender, EventArgs e) {
      // Only full internet access passes; limited, local or constrained access falls through to
      // the alert branch.
      if (Connectivity.NetworkAccess == NetworkAccess.Internet) {
        Logic.OpenRatingUrl(false);
        PopupNavigation.Instance.PopAsync();
      } else {
        Utils.ShowAlert(SafeNotes.Resources.AppResources.Attention, SafeNotes.Resources.AppResources.NoConnectivityToVote, "Ok");
        PopupNavigation.Instance.PopAsync();
      }
    }

    private void ButtonNo_OnClicked(object sender, EventArgs e) {
      PopupNavigation.Instance.PopAsync();
    }

    private void ButtonNoAsk_OnClicked(object sender, EventArgs e) {
      // Sets the flag although no rating page was opened.
      Settings.HasVoted = true;
      PopupNavigation.Instance.PopAsync();
    }
  }
}
