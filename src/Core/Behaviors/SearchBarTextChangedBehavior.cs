/*
 * Forwards each text change of the attached SearchBar to its SearchCommand, passing the new text,
 * so a search runs while the user types.
 */
using Xamarin.Forms;

namespace zenvevan.Core.Behaviors
{
    public class SearchBarTextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.TextChanged += SearchBar_TextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            base.OnDetachingFrom(bindable);

            // Unsubscribing on detach stops the command from running for a bar the behavior has
            // left.
            bindable.TextChanged -= SearchBar_TextChanged;
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchBar = (SearchBar)sender;
            // CanExecute is not checked, and a null command is skipped.
            searchBar.SearchCommand?.Execute(e.NewTextValue);
        }
    }
}
