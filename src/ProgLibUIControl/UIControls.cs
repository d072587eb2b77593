using System;
using System.Windows;
using System.Windows.Controls;

namespace ProgLibUIControl
{
    public static class Adorners
    {
        public static void SetIsVisible(UIElement target, bool visible) { throw new NotImplementedException("Step 8"); }
    }

    public static class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeoutMs) { throw new NotImplementedException("Step 8"); }
    }

    public static class TextBlockExtensions
    {
        public static void TbAutoReSize(this TextBlock tb, double maxFont, double minFont, double step, double pixelsPerDip) { throw new NotImplementedException("Step 8"); }
    }

    public static class uiElement
    {
        public static void setUniformFillRate(Border target, Grid container, double imageHeight, double imageWidth) { throw new NotImplementedException("Step 8"); }
    }
}
