/*
 * Builds the settings page in code as one scrolling stack of labelled rows grouped under headers.
 * Every control binds by path to the page's binding context: switches, steppers and picker
 * selections are bound two-way, and buttons are bound to commands. The small static factories nest
 * inside each other, with CreateSwitchRow and CreateCounterRow both ending in CreateRow.
 */
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : BasePage
	{
		/// <summary>
		/// These three switches are created first and kept as fields; the other switches are built
		/// inline and not stored.
		/// </summary>
		private Switch EnablePreviewImagesSwitch;
		private Switch LimitImagePreviewSwitch;
		private Switch AutoBackupSwitch;

		public SettingsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Builds the page in code. Binding paths are plain strings resolved at run time, so a
		/// renamed property fails silently instead of at compile time.
		/// </summary>
		private void InitializeComponent()
		{
			EnablePreviewImagesSwitch = CreateSwitch("EnablePreviewImages");
			LimitImagePreviewSwitch = CreateSwitch("LimitNumberOfPreviewImages");
			AutoBackupSwitch = CreateSwitch("EnableAutoBackup");

			var layout = new StackLayout { Padding = 10, Spacing = 10 };

			layout.Children.Add(CreateHeader("Security"));
			layout.Children.Add(CreateSwitchRow("Disable PIN", CreateSwitch("DisablePIN")));
			layout.Children.Add(CreateSwitchRow("Enable fingerprint", CreateSwitch("EnableFingerprint")));
			layout.Children.Add(CreateSwitchRow("Autosave when leaving the app", CreateSwitch("AutosaveOnExitingApp")));
			layout.Children.Add(CreateSwitchRow("Log in automatically on correct PIN", CreateSwitch("AutoLoginOnCorrectPin")));
			layout.Children.Add(CreateSwitchRow("Ask for fingerprint on app start", CreateSwitch("AskFingerprintOnAppStart")));
			layout.Children.Add(CreateSwitchRow("Ask for PIN after the app is minimized", CreateSwitch("AskPinAfterAppIsMinimized")));
			layout.Children.Add(CreateSwitchRow("Allow screenshots", CreateSwitch("AllowToTakeScreenshots")));
			layout.Children.Add(CreateCommandButton("Change e-mail", "OpenEmailPopupCommand"));
			layout.Children.Add(CreateCommandButton("Change safe word", "OpenSafeWordPopupCommand"));
			layout.Children.Add(CreateCommandButton("Remove all content", "RemoveAllContentCommand"));

			layout.Children.Add(CreateHeader("Preview images"));
			layout.Children.Add(CreateSwitchRow("Show preview images", EnablePreviewImagesSwitch));
			layout.Children.Add(CreateSwitchRow("Limit number of preview images", LimitImagePreviewSwitch));
			layout.Children.Add(CreateCounterRow("Maximum images on home", "ReduceNumberOfPreviewImagesCommand", "MaxNumberOfImagesInHome", "IncreaseNumberOfPreviewImagesCommand"));

			layout.Children.Add(CreateHeader("Backup"));
			layout.Children.Add(CreateSwitchRow("Automatic backup", AutoBackupSwitch));
			layout.Children.Add(CreateSwitchRow("Upload backups to the cloud", CreateSwitch("EnableAutoBackupUploadToCloud")));
			layout.Children.Add(CreateCounterRow("Days between backups", "ReduceDaysCommand", "DaysPerBackup", "IncreaseDaysCommand"));
			var signOutButton = CreateCommandButton("Sign out of OneDrive", "SignOutOneDriveCommand");
			signOutButton.SetBinding(IsVisibleProperty, "IsSignedIn");
			layout.Children.Add(signOutButton);
			layout.Children.Add(CreateCommandButton("Open file manager", "OpenFileManagerCommand"));
			layout.Children.Add(CreateRow("Photo quality", CreateStepper("PhotoQuality", 10, 100, 10)));

			layout.Children.Add(CreateHeader("Appearance"));
			var colorLabel = new Label { VerticalOptions = LayoutOptions.Center };
			colorLabel.SetBinding(Label.TextProperty, "SelectedColor.Name", BindingMode.TwoWay);
			// Tapping the colour opens the picker dialog.
			var colorTap = new TapGestureRecognizer();
			colorTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectColorCommand");
			colorLabel.GestureRecognizers.Add(colorTap);
			layout.Children.Add(CreateRow("Color", colorLabel));
			var colorPicker = new SfPicker { PickerMode = PickerMode.Dialog };
			colorPicker.ItemTemplate = CreateColorItemTemplate();
			colorPicker.SetBinding(SfPicker.ItemsSourceProperty, "AvailableColors", BindingMode.TwoWay);
			colorPicker.SetBinding(SfPicker.SelectedItemProperty, "SelectedColor", BindingMode.TwoWay);
			colorPicker.SetBinding(SfPicker.IsOpenProperty, "IsColorPickerOpen", BindingMode.TwoWay);
			layout.Children.Add(colorPicker);
			layout.Children.Add(CreateSwitchRow("Dark mode", CreateSwitch("UseDarkMode")));
			layout.Children.Add(CreateSwitchRow("Show only titles", CreateSwitch("ShowOnlyTitles")));
			layout.Children.Add(CreateRow("Font size", CreateStepper("FontSize", 0, 4, 1)));
			layout.Children.Add(CreateSwitchRow("Larger font for notes", CreateSwitch("IncreaseFontSizeForNotes")));
			layout.Children.Add(CreateSwitchRow("Use the phone's language", CreateSwitch("UseLanguagePhoneSettings")));
			layout.Children.Add(CreateRow("Language", CreatePicker("Languages", "SelectedLanguage")));
			layout.Children.Add(CreateSwitchRow("Use the phone's voice", CreateSwitch("UsePhoneSettings")));
			var voicePicker = CreatePicker("Locales", "SelectedLocale");
			voicePicker.ItemDisplayBinding = new Binding("Name");
			layout.Children.Add(CreateRow("Voice", voicePicker));
			layout.Children.Add(CreateSwitchRow("Show reminder icons", CreateSwitch("ShowReminderIcons")));
			layout.Children.Add(CreateCommandButton("Remove all reminders", "RemoveAllRemindersCommand"));
			layout.Children.Add(CreateSwitchRow("Animate notes", CreateSwitch("EnableAnimationOnNotes")));
			layout.Children.Add(CreateSwitchRow("Scroll compatibility mode", CreateSwitch("EnableScrollCompatibiltyMode")));
			// The parameter picks the orientation: "0" portrait, any other landscape.
			layout.Children.Add(CreateCounterRow("Columns in portrait", "ReduceColumnsCommand", "NumColumnsPortrait", "IncreaseColumnsCommand", "0"));
			layout.Children.Add(CreateCounterRow("Columns in landscape", "ReduceColumnsCommand", "NumColumnsLandscape", "IncreaseColumnsCommand", "1"));

			layout.Children.Add(CreateHeader("Pro"));
			layout.Children.Add(CreateCommandButton("Buy", "ShowRemoveAdsCommand"));
			layout.Children.Add(CreateCommandButton("Restore", "RestoreAdsCommand"));

			Content = new ScrollView { Content = layout };
		}

		private static Label CreateHeader(string text)
		{
			return new Label { Text = text, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 10, 0, 0) };
		}

		private static Switch CreateSwitch(string path)
		{
			var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
			// TwoWay, so flipping the switch writes the new value back to the bound property.
			toggle.SetBinding(Switch.IsToggledProperty, path, BindingMode.TwoWay);
			return toggle;
		}

		private static Stepper CreateStepper(string path, double minimum, double maximum, double increment)
		{
			// The arguments are minimum, maximum, initial value and increment. The stepper shows
			// the minimum until the binding supplies a value, so PhotoQuality starts at 10. The
			// minimum must be below the maximum, or the constructor throws.
			var stepper = new Stepper(minimum, maximum, minimum, increment);
			stepper.SetBinding(Stepper.ValueProperty, path, BindingMode.TwoWay);
			return stepper;
		}

		private static Picker CreatePicker(string itemsPath, string selectedPath)
		{
			var picker = new Picker();
			picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
			// Only the selection writes back; the item list is read from the context.
			picker.SetBinding(Picker.SelectedItemProperty, selectedPath, BindingMode.TwoWay);
			return picker;
		}

		private static View CreateRow(string text, View control)
		{
			// Each row has a label on the left that takes the spare width and the given control on
			// the right.
			var row = new StackLayout { Orientation = StackOrientation.Horizontal };
			// FillAndExpand on the label pushes the control to the row's right edge.
			row.Children.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand });
			row.Children.Add(control);
			return row;
		}

		private static View CreateSwitchRow(string text, Switch toggle)
		{
			return CreateRow(text, toggle);
		}

		private static Button CreateCommandButton(string text, string commandPath, string commandParameter = null)
		{
			// The parameter is fixed text that is sent with every execution; it is null when
			// omitted.
			var button = new Button { Text = text, CommandParameter = commandParameter };
			button.SetBinding(Button.CommandProperty, commandPath);
			return button;
		}

		/// <summary>
		/// The shown value changes only through the minus and plus commands.
		/// </summary>
		private static View CreateCounterRow(string text, string reduceCommandPath, string valuePath, string increaseCommandPath, string commandParameter = null)
		{
			// Both buttons send the same parameter, such as "0" for the portrait column count, so
			// one pair of commands can serve several counters.
			var counter = new StackLayout { Orientation = StackOrientation.Horizontal };
			counter.Children.Add(CreateCommandButton("-", reduceCommandPath, commandParameter));
			var valueLabel = new Label { VerticalOptions = LayoutOptions.Center };
			valueLabel.SetBinding(Label.TextProperty, valuePath, BindingMode.TwoWay);
			counter.Children.Add(valueLabel);
			counter.Children.Add(CreateCommandButton("+", increaseCommandPath, commandParameter));
			return CreateRow(text, counter);
		}
	}
}
