using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using HT_Mate;

namespace ProgLibUIControl
{
    /// <summary>
    /// Attached properties that lay an element (Child, set in XAML) over another in its adorner
    /// layer, right-aligned under it, while IsVisible is true. The child takes the adorned
    /// element's DataContext.
    /// </summary>
    public static class Adorners
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.RegisterAttached("Child", typeof(UIElement), typeof(Adorners));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(Adorners), new PropertyMetadata(false, IsVisibleChanged));

        public static UIElement GetChild(UIElement target) { return (UIElement)target.GetValue(ChildProperty); }
        public static void SetChild(UIElement target, UIElement child) { target.SetValue(ChildProperty, child); }

        /// <summary>
        /// Does nothing before the target is in a window (no adorner layer yet).
        /// </summary>
        public static void SetIsVisible(UIElement target, bool visible) { target.SetValue(IsVisibleProperty, visible); }

        private static void IsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement target = (UIElement)d;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null || GetChild(target) == null) return;

            // One adorner per target, added on first show and then only hidden or shown, so the
            // child never needs a new visual parent.
            ChildAdorner adorner = layer.GetAdorners(target)?.OfType<ChildAdorner>().FirstOrDefault();
            if (adorner == null)
                layer.Add(adorner = new ChildAdorner(target, GetChild(target)));
            adorner.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private class ChildAdorner : Adorner
        {
            private readonly UIElement child;

            public ChildAdorner(UIElement adorned, UIElement child) : base(adorned)
            {
                this.child = child;
                AddVisualChild(child);
                if (child is FrameworkElement fe)
                    fe.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = adorned });
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return child; }

            protected override Size MeasureOverride(Size constraint)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                child.Arrange(new Rect(new Point(AdornedElement.RenderSize.Width - child.DesiredSize.Width, AdornedElement.RenderSize.Height), child.DesiredSize));
                return finalSize;
            }
        }
    }

    public static class AutoClosingMessageBox
    {
        /// <summary>
        /// Modal like MessageBox.Show (caption as heading, one confirm button), but closes itself
        /// after timeoutMs.
        /// </summary>
        public static void Show(string text, string caption, int timeoutMs)
        {
            WinShowMessage win = new WinShowMessage(text, caption);
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(timeoutMs) };
            timer.Tick += (s, e) => win.Close();
            timer.Start();
            win.ShowDialog();
            timer.Stop();
        }
    }

    public static class TextBlockExtensions
    {
        /// <summary>
        /// Sets the font size to the largest of maxFont, maxFont - step, ... down to minFont at
        /// which the text fits on one line in the TextBlock's current width; minFont if none does.
        /// </summary>
        public static void TbAutoReSize(this TextBlock tb, double maxFont, double minFont, double step, double pixelsPerDip)
        {
            Typeface face = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
            double size = maxFont;
            while (size > minFont && new FormattedText(tb.Text, CultureInfo.CurrentUICulture, tb.FlowDirection, face, size, tb.Foreground, pixelsPerDip).Width > tb.ActualWidth)
                size = Math.Max(size - step, minFont);
            tb.FontSize = size;
        }
    }

    public static class uiElement
    {
        /// <summary>
        /// Sizes target to the largest rectangle with the image's aspect that fits in container
        /// (the border, with its default alignment, is centred there), so an ImageBrush
        /// background is not distorted. Left unsized while the container has no size yet.
        /// </summary>
        public static void setUniformFillRate(Border target, Grid container, double imageHeight, double imageWidth)
        {
            double rate = Math.Min(container.ActualWidth / imageWidth, container.ActualHeight / imageHeight);
            if (rate > 0 && rate < double.PositiveInfinity)
            {
                target.Width = imageWidth * rate;
                target.Height = imageHeight * rate;
            }
        }
    }
}
