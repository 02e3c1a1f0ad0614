/*
 * StackLayout subclass that adds no members or behaviour.
 */
using Xamarin.Forms;

namespace SafeNotes.Controls
{
    public class ChatStackLayout : StackLayout
    {
        public ChatStackLayout()
        {
        }
    }
}
