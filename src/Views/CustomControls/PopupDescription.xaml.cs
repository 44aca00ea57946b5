/*
 * Shows a closable popup with a title and a description. Two bindable string properties pass each
 * non-null value to their labels through property-changed callbacks, and the close handler hides
 * the whole view. Bindings and styles call SetValue directly instead of the CLR setters, so the
 * callbacks, not the setters, keep the labels in step with the properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDescription : ContentView
    {
        public static readonly BindableProperty TitleProperty =
           BindableProperty.Create("Title", typeof(string), typeof(PopupDescription), null, BindingMode.TwoWay,
               propertyChanged: (bindable, oldValue, newValue) =>
               {
                   // A null value is ignored, so clearing Title leaves the label showing its
                   // previous text.
                   if (newValue != null)
                   {
                       var addressControl = bindable as PopupDescription;
                       if (addressControl != null)
                       {
                           addressControl.LabelTitle.Text = (string)newValue;
                       }
                   }
               });

        public static readonly BindableProperty DescriptionProperty =
                  BindableProperty.Create("Description", typeof(string), typeof(PopupDescription), null, BindingMode.TwoWay,
                      propertyChanged: (bindable, oldValue, newValue) =>
                      {
                          // Same rule as the title: a null value leaves LabelDescription
                          // unchanged.
                          if (newValue != null)
                          {
                              var addressControl = bindable as PopupDescription;
                              if (addressControl != null)
                              {
                                  addressControl.LabelDescription.Text = (string)newValue;
                              }
                          }
                      });

        public string Title
        {
            set
            {
                // The ordinal comparison skips the store when nothing changed, so setting "A"
                // twice writes it only once.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
            get { return (string)GetValue(TitleProperty); }
        }

        public string Description
        {
            set
            {
                if (string.Equals(Description, value, StringComparison.Ordinal))
                    return;

                SetValue(DescriptionProperty, value);
                OnPropertyChanged(nameof(Description));
            }
            get { return (string)GetValue(DescriptionProperty); }
        }


        public PopupDescription()
        {
            InitializeComponent();
        }

        private void ButtonClose_OnClicked(object sender, EventArgs e)
        {
            // This hides the control rather than removing it, so showing it again needs IsVisible
            // set back to true from outside.
            IsVisible = false;
        }
    }
}
