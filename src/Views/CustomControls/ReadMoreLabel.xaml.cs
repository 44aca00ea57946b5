/*
 * Displays one text in two child labels, a short one and a full one, and keeps only one of them
 * visible. Setting Text copies the string into both labels. Setting Expanded to true shows
 * FullLabel and hides SmallLabel, and false does the reverse. A tap switches the visibility
 * directly and leaves Expanded unchanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadMoreLabel : ContentView
    {
        public static readonly BindableProperty ExpandedProperty =
            BindableProperty.Create("ReadMoreLabel",
                typeof(bool),
                typeof(ContentView),
                default(bool),
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue != null)
                    {
                        var control = bindable as ReadMoreLabel;
                        if (control != null)
                        {
                            bool expanded = (bool)newValue;
                            // The two labels always get opposite visibility. For example, true
                            // hides SmallLabel and shows FullLabel.
                            control.SmallLabel.IsVisible = !expanded;
                            control.FullLabel.IsVisible = expanded;

                        }
                    }
                }
                );


        public ReadMoreLabel()
        {
            // Loads the XAML that creates the labels the property callbacks write to.
            InitializeComponent();
        }

        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set
            {
                // An unchanged value returns here, so no property change notification is raised.
                if (Expanded == value)
                    return;

                SetValue(ExpandedProperty, value);
                OnPropertyChanged(nameof(Expanded));
            }
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("ReadMoreLabel",
                typeof(string),
                typeof(ContentView),
                default(string),
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // A null text returns here, so both labels keep their earlier text instead of
                    // being cleared.
                    if (newValue != null)
                    {
                        var control = bindable as ReadMoreLabel;
                        if (control != null)
                        {
                            string text = (string)newValue;
                            control.SmallLabel.Text = text;
                            control.FullLabel.Text = text;


                        }
                    }
                }
                );

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // The comparison is ordinal and case-sensitive. "Ab" and "ab" count as different,
                // so the new value is set.
                if (string.Equals(this.Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Fulltext gets the opposite of SmallLabel's new visibility. Expanded is not updated,
            // so it can differ from what is shown.
            SmallLabel.IsVisible = !SmallLabel.IsVisible;
            Fulltext.IsVisible = !SmallLabel.IsVisible;
        }
    }
}
