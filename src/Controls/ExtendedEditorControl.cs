/*
 * Maps one bindable flag onto the editor's built-in AutoSize setting, so that a view can switch
 * text-driven resizing on or off through binding.
 */
using Xamarin.Forms;

namespace zenvevan.Controls
{
    /// <summary>
    /// An editor that, while IsExpandable is true, grows and shrinks with its text.
    /// </summary>
    public class ExtendedEditorControl : Editor
    {
        /// <summary>
        /// The callback runs only when the value changes, so while the flag keeps its default
        /// false, AutoSize is never written and keeps whatever value it was given.
        /// </summary>
        public static readonly BindableProperty IsExpandableProperty =
            BindableProperty.Create(nameof(IsExpandable), typeof(bool), typeof(ExtendedEditorControl), false,
                propertyChanged: OnIsExpandableChanged);

        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        private static void OnIsExpandableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Editor)bindable).AutoSize = (bool)newValue ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled;
        }
    }
}
