using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Views.Cells
{
    /// <summary>
    /// Shows the current user's chat messages with OutgoingViewCell and everyone else's with
    /// IncomingViewCell.
    /// </summary>
    public class MessageTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incoming = new DataTemplate(typeof(IncomingViewCell));
        private readonly DataTemplate outgoing = new DataTemplate(typeof(OutgoingViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ((Message)item).IsMine ? outgoing : incoming;
        }
    }
}
