using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Resources;

namespace zenvevan.Core.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// Looks the key up in AppResources for AppResources.Culture (the UI culture when unset).
        /// A key the resources lack comes back as "#key", so it shows instead of an empty label.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? "#" + Text;
        }
    }
}
