/*
 * Describes an app entry with a name, description, image and one store link per platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SafeNotes.Models
{
    [Preserve(AllMembers = true)]
    public class MobileApp
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string LinkDroid { get; set; }
        public string LinkiOS { get; set; }
        /// <summary>
        /// Android gets LinkDroid; every other runtime platform, not only iOS, gets LinkiOS.
        /// </summary>
        public string Link => Device.RuntimePlatform == Device.Android ? LinkDroid : LinkiOS;

        /// <summary>
        /// Lets an instance be created empty and filled later through its setters.
        /// </summary>
        public MobileApp() { }

        public MobileApp(string name, string description, string image, string linkDroid, string linkiOS)
        {
            Name = name;
            Description = description;
            Image = image;
            LinkDroid = linkDroid;
            LinkiOS = linkiOS;
        }
    }
}
