// Stand-in for Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager (not served here): resx strings in the chosen culture.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// One shared manager answers indexer reads from the ResourceManager passed to Init, in
    /// CurrentCulture; a read before Init throws InvalidOperationException.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        private static LocalizationResourceManager current = new LocalizationResourceManager();

        private ResourceManager resourceManager;
        private CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        public static LocalizationResourceManager Current => current;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The culture the strings are read in; setting it refreshes every binding to this manager.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value ?? throw new ArgumentNullException(nameof(value));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public string this[string text]
        {
            get
            {
                if (resourceManager == null)
                {
                    throw new InvalidOperationException("LocalizationResourceManager.Current.Init must be called before reading a string.");
                }

                return resourceManager.GetString(text, currentCulture);
            }
        }

        public void Init(ResourceManager resource)
        {
            resourceManager = resource ?? throw new ArgumentNullException(nameof(resource));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
