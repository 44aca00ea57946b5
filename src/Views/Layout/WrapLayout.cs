using System;
using Xamarin.Forms;

namespace zenvevan.Views.Layout
{
    /// <summary>
    /// Lays its children out left to right, starting a new row when the next child no longer
    /// fits the width.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint, null);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        /// <summary>
        /// Walks the visible children in rows within the width; places them when an origin is
        /// given, and returns the size the rows take.
        /// </summary>
        private Size Arrange(double width, Point? origin)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var childSize = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                if (rowX > 0 && rowX + childSize.Width > width)
                {
                    rowX = 0;
                    rowY += rowHeight;
                    rowHeight = 0;
                }

                if (origin.HasValue)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + rowX, origin.Value.Y + rowY, childSize.Width, childSize.Height));

                rowX += childSize.Width;
                rowHeight = Math.Max(rowHeight, childSize.Height);
                usedWidth = Math.Max(usedWidth, rowX);
            }

            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
