// Stands in for Xamarin.Forms.MultiSelectListView.SelectedItemBehavior: when a ListView row is selected, runs Command
// with the item and clears the selection again, so the row does not stay highlighted.
using System.Windows.Input;

namespace Xamarin.Forms.MultiSelectListView
{
    public class SelectedItemBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SelectedItemBehavior));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemSelected += OnItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemSelected -= OnItemSelected;
            base.OnDetachingFrom(bindable);
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            if (Command != null && Command.CanExecute(e.SelectedItem))
                Command.Execute(e.SelectedItem);
            ((ListView)sender).SelectedItem = null;
        }
    }
}
