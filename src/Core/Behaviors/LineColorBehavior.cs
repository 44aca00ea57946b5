/*
 * Attached properties that turn a line-colour routing effect on or off for a view. Setting
 * ApplyLineColor to true adds the effect, and false removes the first such effect found. LineColor
 * only holds a colour on the view, and this class never reads it.
 */
using System.Linq;
using Xamarin.Forms;

namespace zenvevan.Core.Behaviors
{
    /// <summary>
    /// Attached properties that give an entry a coloured underline: ApplyLineColor adds the
    /// platform line-colour effect, which draws the line in LineColor.
    /// </summary>
    public static class LineColorBehavior
    {
        public static readonly BindableProperty ApplyLineColorProperty =
            BindableProperty.CreateAttached("ApplyLineColor", typeof(bool), typeof(LineColorBehavior), false,
                propertyChanged: OnApplyLineColorChanged);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.CreateAttached("LineColor", typeof(Color), typeof(LineColorBehavior), Color.Default);

        public static bool GetApplyLineColor(BindableObject view)
        {
            return (bool)view.GetValue(ApplyLineColorProperty);
        }

        public static void SetApplyLineColor(BindableObject view, bool value)
        {
            view.SetValue(ApplyLineColorProperty, value);
        }

        public static Color GetLineColor(BindableObject view)
        {
            return (Color)view.GetValue(LineColorProperty);
        }

        public static void SetLineColor(BindableObject view, Color value)
        {
            view.SetValue(LineColorProperty, value);
        }

        private static void OnApplyLineColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            // On a bindable that is not a View, the flag is stored but has no effect.
            if (view == null)
                return;

            if ((bool)newValue)
            {
                // The callback runs only on real changes, so setting true twice in a row adds one
                // effect, not two.
                view.Effects.Add(new EntryLineColorEffect());
            }
            else
            {
                // Finding the effect by its type means no reference to it has to be kept per view.
                var effect = view.Effects.FirstOrDefault(e => e is EntryLineColorEffect);
                if (effect != null)
                    view.Effects.Remove(effect);
            }
        }

        /// <summary>
        /// Resolved by the platform, which reads the entry's LineColor.
        /// </summary>
        private class EntryLineColorEffect : RoutingEffect
        {
            /// <summary>
            /// The string must match the group and name under which a platform effect is exported,
            /// or the routing effect resolves to nothing.
            /// </summary>
            public EntryLineColorEffect() : base("zenvevan.EntryLineColorEffect")
            {
            }
        }
    }
}
