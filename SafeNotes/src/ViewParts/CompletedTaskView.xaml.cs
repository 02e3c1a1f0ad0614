/*
 * A content view for completed items that scrolls its MyCompleteItemsScroller, either to an item
 * picked by its position or to a given element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SafeNotes.ViewParts
{


	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompletedTaskView : ContentView
	{


		public CompletedTaskView()
		{

			InitializeComponent();

		}





		#region Methods and Functions


	
		#region View Related 

		internal void ScrollLIstView(int count)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					var element = MyCompleteItemsScroller.Children[0].LogicalChildren;
					// The count is treated as 1-based, so a count of 3 scrolls to index 2 among
					// the first child's logical children and places that child at the end, without
					// animation.
					MyCompleteItemsScroller.ScrollToAsync(element[count - 1], ScrollToPosition.End, false);

				});


			}
			catch (Exception)
			{

				
			}
		} 

		
		internal void ScrollScrollView(Element item)
		{
			// Animated, and only scrolls as far as needed to bring the item into view.
			MyCompleteItemsScroller.ScrollToAsync(item, ScrollToPosition.MakeVisible, true);


		}

	 
		#endregion View Related


		#endregion Methods and Functions 

	}
}
