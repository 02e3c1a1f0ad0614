using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SafeNotes.ViewModels;
using SafeNotes.Models;
using SafeNotes.Popups;
using SafeNotes.Helpers;
using Microsoft.Graph;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class OnlineFilesPage : BasePage
    {
        /// <summary>
        /// Built in code rather than XAML; every swipe action reads the row to act on from this
        /// list's selection, so an action does nothing while nothing is selected.
        /// </summary>
        private SfListView MyList;

        public OnlineFilesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wraps the translate markup extension so text bound in code follows the same localization
        /// as XAML.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            // Toolbar title
            Title = "Microsoft OneDrive";

            Label ToolbarLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            ToolbarLabel.SetBinding(Label.TextProperty, nameof(OnlineFilesViewModel.ToolbarText));
            ToolbarLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");
            ToolbarLabel.SetBinding(TouchEffect.CommandProperty, nameof(OnlineFilesViewModel.SignInCommand));

            Label ServiceLabel = new Label
            {
                Text = "Microsoft OneDrive",
                VerticalTextAlignment = TextAlignment.Center
            };
            ServiceLabel.SetDynamicResource(Label.FontSizeProperty, "Size16");

            NavigationPage.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = (Thickness)Application.Current.Resources["Size5"],
                Children =
                {
                    ServiceLabel,
                    ToolbarLabel
                }
            });

            // Page content
            StackLayout MainStackLayout = new StackLayout();

            // Set background based on theme
            MainStackLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)Application.Current.Resources["PageBackGroundColor"],
                (Color)Application.Current.Resources["DarkPageBackGroundColor"]);

            Label SwipeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            SwipeLabel.SetBinding(Label.TextProperty, Translate("SwipeOnEachBackupForActions"));
            SwipeLabel.SetDynamicResource(Label.FontSizeProperty, "Size10");
            SwipeLabel.SetDynamicResource(View.MarginProperty, "Size5");
            MainStackLayout.Children.Add(SwipeLabel);

            MyList = new SfListView
            {
                StyleId = "MyList",
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                AllowSwiping = true,
                AutoFitMode = AutoFitMode.DynamicHeight
            };
            MyList.SetBinding(SfListView.ItemsSourceProperty, nameof(OnlineFilesViewModel.Items));
            MyList.SetDynamicResource(View.MarginProperty, "Size5");
            MyList.SetBinding(VisualElement.IsVisibleProperty, nameof(OnlineFilesViewModel.HasItems));
            MyList.SetDynamicResource(SfListView.SwipeOffsetProperty, "Size120");

            // Backup actions (restore, download, verify or delete)
            MyList.RightSwipeTemplate = new DataTemplate(() =>
            {
                Grid SwipeTemplate = new Grid();
                SwipeTemplate.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                SwipeTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                SwipeTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                SwipeTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                SwipeTemplate.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                #region Restore Template
                StackLayout RestoreStack = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
                };
                Label RestoreLabel = new Label
                {
                    TextColor = Color.White,
                    Text = AppResources.RestoreBackupTitle,
                    FontSize = (double)Application.Current.Resources["Size10"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 200
                };
                RestoreLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            int SelectedIndex = MyList.SelectedIndex;
                            if (SelectedIndex >= 0)
                            {
                                if ((bool)await PopupService.Instance.DisplayAlert(AppResources.RestoreBackupTitle,
                                    AppResources.RestoreBackupMessage, AppResources.Yes, AppResources.No))
                                {
                                    await ExcuteRestoreBackupCommand();
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            MyList.ResetSwipe();
                        }
                    }),
                    NumberOfTapsRequired = 1
                });

                RestoreStack.Children.Add(RestoreLabel);
                Grid.SetRow(RestoreStack, 0);
                Grid.SetColumn(RestoreStack, 0);
                SwipeTemplate.Children.Add(RestoreStack);

                #endregion Restore Template

                #region Download Template
                StackLayout DownloadStack = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#329A47")
                };
                Label DownloadLabel = new Label
                {
                    TextColor = Color.White,
                    Text = AppResources.DownloadBackupTitle,
                    FontSize = (double)Application.Current.Resources["Size10"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 200
                };
                DownloadLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            int SelectedIndex = MyList.SelectedIndex;
                            if (SelectedIndex >= 0)
                            {
                                if ((bool)await PopupService.Instance.DisplayAlert(AppResources.DownloadBackupTitle,
                                    AppResources.DownloadBackupMessage, AppResources.Yes, AppResources.No))
                                {
                                    await ExcuteDownloadBackupCommand();
                                }
                            }
                        }
                        catch { }
                        finally
                        {
                            MyList.ResetSwipe();
                        }
                    }),
                    NumberOfTapsRequired = 1
                });

                DownloadStack.Children.Add(DownloadLabel);
                Grid.SetRow(DownloadStack, 0);
                Grid.SetColumn(DownloadStack, 1);
                SwipeTemplate.Children.Add(DownloadStack);

                #endregion Download Template

                #region Verify Template
                StackLayout VerifyStack = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
                };
                Label VerifyLabel = new Label
                {
                    TextColor = Color.White,
                    Text = AppResources.VerifyBackup,
                    FontSize = (double)Application.Current.Resources["Size10"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 200
                };
                VerifyLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            int SelectedIndex = MyList.SelectedIndex;
                            if (SelectedIndex >= 0)
                            {
                                await ExcuteVerifyBackupCommand();
                            }
                        }
                        catch { }
                        finally
                        {
                            MyList.ResetSwipe();
                        }
                    }),
                    NumberOfTapsRequired = 1
                });

                VerifyStack.Children.Add(VerifyLabel);
                Grid.SetRow(VerifyStack, 0);
                Grid.SetColumn(VerifyStack, 2);
                SwipeTemplate.Children.Add(VerifyStack);

                #endregion Verify Template

                #region Delete Template
                StackLayout DeleteStack = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["DangerColor"]
                };
                Label DeleteLabel = new Label
                {
                    TextColor = Color.White,
                    Text = AppResources.DeleteBackupTitle,
                    FontSize = (double)Application.Current.Resources["Size10"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 200
                };
                DeleteLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            int SelectedIndex = MyList.SelectedIndex;
                            if (SelectedIndex >= 0 &&
                                ((DriveItem)MyList.SelectedItems[0]).Folder == null)
                            {
                                if ((bool)await PopupService.Instance.DisplayAlert(AppResources.DeleteBackupTitle,
                                    AppResources.DeleteBackupMessage, AppResources.Yes, AppResources.No))
                                {
                                    await ExcuteDeleteBackupCommand();
                                }
                            }
                            else
                            {
                                await PopupService.Instance.DisplayAlert(AppResources.Attention,
                                AppResources.BackupDeleteFolderOrSubFolder, AppResources.OK);
                            }
                        }
                        catch { }
                        finally
                        {
                            MyList.ResetSwipe();
                        }
                    }),
                    NumberOfTapsRequired = 1
                });

                DeleteStack.Children.Add(DeleteLabel);
                Grid.SetRow(DeleteStack, 0);
                Grid.SetColumn(DeleteStack, 3);
                SwipeTemplate.Children.Add(DeleteStack);

                #endregion Delete Template

                return SwipeTemplate;
            });

            MyList.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout StackLayout = new StackLayout
                {
                    Padding = (Thickness)Application.Current.Resources["Size5"],
                    Margin = (Thickness)Application.Current.Resources["Size5"]
                };
                // Label text
                Label BackupLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                BackupLabel.SetBinding(Label.TextProperty, "Name");

                BackupLabel.FontAttributes = FontAttributes.Bold;
                StackLayout.Children.Add(BackupLabel);
                return StackLayout;
            });
            MainStackLayout.Children.Add(MyList);

            // Shown while there are no backups to list
            StackLayout ButtonStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

            ButtonStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding(nameof(OnlineFilesViewModel.HasItems)),
                Value = true,
                Setters =
                {
                    new Setter()
                    {
                        Property = VisualElement.IsVisibleProperty,
                        Value = false
                    }
                }
            });

            Label NoBackupIcon = new Label
            {
                Text = "\uF0C2",
                FontFamily = "FAS",
                HorizontalTextAlignment = TextAlignment.Center
            };
            NoBackupIcon.SetDynamicResource(Label.FontSizeProperty, "Size60");
            ButtonStack.Children.Add(NoBackupIcon);

            Label NoBackupLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            NoBackupLabel.SetBinding(Label.TextProperty, Translate("NoBackupAvailable"));
            NoBackupLabel.SetDynamicResource(View.MarginProperty, "Size20");

            NoBackupLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSignedIn"),
                Value = false,
                Setters =
                {
                    new Setter()
                    {
                        Property = Label.TextProperty,
                        Value = Translate("NoOneDriveConnection")
                    }
                }
            });
            ButtonStack.Children.Add(NoBackupLabel);

            MainStackLayout.Children.Add(ButtonStack);

            Content = MainStackLayout;
        }
    }
}
