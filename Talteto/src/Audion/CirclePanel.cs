/*
 * Lays each child of a grid out on a circle of fixed radius 185 around the panel's center, at
 * equal angles. Each child is also rotated to match its place on the circle. Measuring lets
 * children report their natural sizes, which arranging then uses as each child's rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Audion
{
    public class CirclePanel : Grid
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            // Infinite space lets each child report its natural DesiredSize, which ArrangeOverride
            // uses as the width and height of its rectangle.
            foreach (UIElement child in Children)
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // An empty panel returns at once, before the angle step divides 360 by the child
            // count.
            if (Children.Count == 0) return finalSize;

            var currentAngle = 0.0;
            var currentAngleInDeg = 0.0;
            var angleBetweenChildren = 360.0 / Children.Count;
            var angleBetweenChildrenInRad = angleBetweenChildren * (Math.PI / 180);
            var radius = 185;         

            var centerX = finalSize.Width / 2;
            // Working the Y formula below gives H/2 - radius·cos(angle). With four children, at
            // 0°, 90°, 180° and 270°, they land clockwise at the top, right, bottom and left of
            // the center.
            var centerY = finalSize.Height / 2 + radius;

            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                var childPoint = new Point(
                    centerX + (Math.Sin(currentAngle) * radius),
                    finalSize.Height - centerY + ((1.0 - Math.Cos(currentAngle)) * radius));

                child.Arrange(new Rect(
                    childPoint.X,
                    childPoint.Y,
                    child.DesiredSize.Width,
                    child.DesiredSize.Height));

                child.RenderTransformOrigin = new Point(0, 0);
                // The rotation turns about the child's top-left corner. The first child, at the
                // top, is rotated by -180 degrees.
                child.RenderTransform = new RotateTransform(currentAngleInDeg - 180.0);

                currentAngle += angleBetweenChildrenInRad;
                currentAngleInDeg += angleBetweenChildren;
            }

            return finalSize;
        }
    }
}
