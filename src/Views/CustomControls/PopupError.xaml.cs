/*
 * Shows an error message in a dismissible view: the bindable Text feeds the label, and the close
 * button clears the stored service-error state, hides the view, restores the generic message and
 * then runs an optional callback.
 */
using System;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Views.CustomControls
{
    public partial class PopupError : ContentView
    {
        /// <summary>
        /// Two-way binding; the change callback copies each non-null value into lblErrorMessage, so
        /// setting null leaves the previous label text.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text",
            typeof(string),
            typeof(PopupError),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue != null)
                {
                    var pop = bindable as PopupError;
                    if (pop != null)
                    {
                        var value = (string) newValue;
                        pop.lblErrorMessage.Text = value;
                    }
                }
            });

        private Action _postCloseAction;

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set
            {
                // Ordinal comparison skips both the store and the extra notification when the text
                // is unchanged.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public PopupError()
        {
            InitializeComponent();
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            IsVisible = false;
            // Resetting here means a later reopen without new text shows the generic message.
            Text = AppResources.MessageGenericError;
            // Runs last, so the callback sees the cleared settings and hidden view.
            PostCloseAction?.Invoke();
        }

        public Action PostCloseAction
        {
            get { return _postCloseAction; }
            set
            {
                if (Equals(_postCloseAction, value))
                {
                    return;
                }

                _postCloseAction = value;
                OnPropertyChanged("PostCloseAction");
            }
        }
    }
}
