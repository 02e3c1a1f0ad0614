// Stand-in for the Syncfusion Xamarin packages (not served here): the one control class of this stand-in.
using System.Collections.Generic;

namespace Syncfusion
{
    /// <summary>
    /// What the app hands to Syncfusion (licence keys) and what a person picks in an SfPicker dialog.
    /// </summary>
    public static class SyncfusionStandIn
    {
        /// <summary>Every key given to SyncfusionLicenseProvider.RegisterLicense, in order. Never validated.</summary>
        public static List<string> RegisteredLicenseKeys { get; } = new List<string>();

        /// <summary>
        /// The item a person picks each time an SfPicker opens (it must be one of the picker's items);
        /// null means the person cancels the dialog. An empty queue throws when a picker opens.
        /// </summary>
        public static Queue<object> PickerChoices { get; } = new Queue<object>();

        public static void Reset()
        {
            RegisteredLicenseKeys.Clear();
            PickerChoices.Clear();
        }
    }
}
