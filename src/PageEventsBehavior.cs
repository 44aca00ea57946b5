using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace zenvevan
{
    /// <summary>
    /// Raises DoInitialize, and waits for it, the first time the page it is attached to appears.
    /// </summary>
    public class PageEventsBehavior : Behavior<Page>
    {
        private bool initialized;

        /// <summary>
        /// A page's initialization, such as BaseContentPage's DoInitialize.
        /// </summary>
        public delegate Task InitializeHandler();

        public event InitializeHandler DoInitialize;

        protected override void OnAttachedTo(Page bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Appearing += Page_Appearing;
        }

        protected override void OnDetachingFrom(Page bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.Appearing -= Page_Appearing;
        }

        private async void Page_Appearing(object sender, EventArgs e)
        {
            if (initialized || DoInitialize == null)
                return;

            initialized = true;
            await DoInitialize();
        }
    }
}
