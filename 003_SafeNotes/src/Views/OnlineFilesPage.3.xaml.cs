using Microsoft.Graph;
using SafeNotes.Graph;
using SafeNotes.Resources;
using SafeNotes.ViewModels;
using SafeNotes.Views.Popups;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SafeNotes.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlineFilesPage : BasePage
    {
        private SfListView MyList;

        public OnlineFilesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings name view-model properties by string and resolve against BindingContext, which
        /// this page never sets.
        /// </summary>
        private void InitializeComponent()
        {
            var signInItem = new ToolbarItem();
            signInItem.SetBinding(MenuItem.TextProperty, nameof(OnlineFilesViewModel.ToolbarText));
            signInItem.SetBinding(MenuItem.CommandProperty, nameof(OnlineFilesViewModel.SignInCommand));
            ToolbarItems.Add(signInItem);

            MyList = new SfListView();
            MyList.SetBinding(SfListView.ItemsSourceProperty, nameof(OnlineFilesViewModel.Items));
            MyList.SetBinding(VisualElement.IsVisibleProperty, nameof(OnlineFilesViewModel.HasItems));

            Content = MyList;
        }
    }
}
