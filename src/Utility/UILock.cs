using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace HT_Mate.Utility
{
    /// <summary>
    /// Wait cover over a window: the given grid (laid over the content, with a background so it
    /// takes the clicks) is shown with a turning ring and a wait cursor, then hidden again.
    /// </summary>
    public class UILock
    {
        private Ellipse ring;

        public void showWaitCover(bool show, Grid cover)
        {
            cover.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            cover.Cursor = show ? Cursors.Wait : null;
            if (ring != null)
            {
                ring.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                cover.Children.Remove(ring);
                ring = null;
            }
            if (!show) return;

            ring = new Ellipse() { Width = 40, Height = 40, Stroke = Brushes.White, StrokeThickness = 4, StrokeDashArray = new DoubleCollection() { 2, 2 },
                                   RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform() };
            ring.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            cover.Children.Add(ring);
        }
    }
}
