/*
 * Clamps the height an editor asks for during layout to a bindable minimum and maximum, keeping
 * the width and minimum size that the base editor measured. Changing either bound forces a new
 * measure, so the new limit applies at once.
 */
using System;
using Xamarin.Forms;

namespace zenvevan.Controls
{
    /// <summary>
    /// An editor whose height, as it sizes itself to its text, stays between
    /// AutoSizeMinimumHeight and AutoSizeMaximumHeight.
    /// </summary>
    public class CustomAutoSizeEditor : Editor
    {
        public static readonly BindableProperty AutoSizeMaximumHeightProperty =
            BindableProperty.Create("AutoSizeMaximumHeight", typeof(double), typeof(CustomAutoSizeEditor), double.PositiveInfinity,
                propertyChanged: OnAutoSizeHeightChanged);

        public static readonly BindableProperty AutoSizeMinimumHeightProperty =
            BindableProperty.Create("AutoSizeMinimumHeight", typeof(double), typeof(CustomAutoSizeEditor), 0d,
                propertyChanged: OnAutoSizeHeightChanged);

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            // Max first, then Min: a measured 300 with bounds 40 to 200 gives 200, and 20 gives
            // 40. If the minimum is above the maximum, the maximum wins. With the defaults of 0
            // and infinity the height passes through unchanged.
            var height = Math.Min(Math.Max(size.Request.Height, (double)GetValue(AutoSizeMinimumHeightProperty)),
                (double)GetValue(AutoSizeMaximumHeightProperty));

            return new SizeRequest(new Size(size.Request.Width, height), size.Minimum);
        }

        private static void OnAutoSizeHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomAutoSizeEditor)bindable).InvalidateMeasure();
        }
    }
}
