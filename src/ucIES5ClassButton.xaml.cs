/*
 * Builds a text button whose shape and size come from one of four button types, and whose click
 * reports the control's Name. The constructor sets the text, either from a multilingual key or as
 * literal text. It then applies the type's styling, stores the callback and assigns Name, in that
 * order. A mouse-up wraps Name in IES5BtnEventArgs and passes it to the stored callback, so the
 * receiver tells buttons apart by the name chosen at construction. isSelect repaints between the
 * selected and main resource brushes. subjectID, sbjInfo and ePI are plain properties for the
 * owner and are not read here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static HT_ARM.HiTeachMultiLang;
using HT_Remote;


namespace HT_Mate
{
    /// <summary>
    /// ucIES5ClassButton.xaml 的互動邏輯
    /// </summary>
    public partial class ucIES5ClassButton : UserControl
    {
        /// <summary>
        /// Invoked on mouse-up; when null, the click is ignored.
        /// </summary>
        private RoutedEventHandler Click;

        /// <summary>
        /// Assigning always repaints through setSelect; the getter returns only the last assigned
        /// value.
        /// </summary>
        public bool isSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; setSelect(value); }
        }

        private bool _isSelect = false;

        private void setSelect(bool b)
        {
            if (b)
            {
                // Selected uses the BackGroundSelected resource with black text, and unselected
                // goes back to the main background and foreground resources.
                bdrIes5Btn.Background = (Brush)Resources["BackGroundSelected"];
                tbIes5Btn.Foreground = Brushes.Black;
            }
            else
            {
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                tbIes5Btn.Foreground = (Brush)Resources["ForeGroundMain"];
            }
        }

        public string subjectID { get; set; }
        public subjectInfo sbjInfo { get; set; }
        public examPaperInfo ePI { get; set; }

        /// <summary>
        /// Defaults shared by the Class type and the fallback branch; Subject and Confirm override
        /// only the radius, size and font size.
        /// </summary>
        CornerRadius defCornerRadius = new CornerRadius(4, 4, 4, 4);
        Thickness defBorderThickness = new Thickness(1);
        HorizontalAlignment defHorizontalAlignment = HorizontalAlignment.Left;
        double defWidth = 150;
        double defHeight = 31;
        Thickness defTextThickness = new Thickness(0, 2, 2, 0);
        double defTextFontSize = 21;
        FontWeight defFontWeight = FontWeights.Bold;


        /// <summary>
        /// Period has no branch of its own in SetButtonType and falls through to the same styling
        /// as Class.
        /// </summary>
        public enum Ies5ButonType
        {
            Class, Period, Subject, Confirm
        }

        public ucIES5ClassButton(string btnName, string btnTextML, RoutedEventHandler Click, Ies5ButonType BtnType = Ies5ButonType.Class, 
            bool isUsingMLstring = true)
        {
            InitializeComponent();
            // With isUsingMLstring true, btnTextML is handed to mlARM.setQueryableMLString
            // together with the text block; with false, it is shown as literal text.
            if(isUsingMLstring) mlARM.setQueryableMLString(tbIes5Btn, btnTextML);
            else tbIes5Btn.Text = btnTextML;
            SetButtonType(BtnType);
            this.Click = Click;
            // FrameworkElement.Name rejects strings that are not valid identifiers, so btnName
            // must be one; it is also the value reported on click.
            this.Name = btnName;
        }

        /// <summary>
        /// Every branch sets the same nine properties, so whichever type is applied fully
        /// overwrites any earlier styling.
        /// </summary>
        private void SetButtonType(Ies5ButonType BtnType)
        {
            if (BtnType == Ies5ButonType.Class)
            {
                bdrIes5Btn.CornerRadius = defCornerRadius;
                bdrIes5Btn.BorderThickness = defBorderThickness;
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                bdrIes5Btn.HorizontalAlignment = defHorizontalAlignment;
                bdrIes5Btn.Width = defWidth;
                bdrIes5Btn.Height = defHeight;
                tbIes5Btn.FontSize = defTextFontSize;
                tbIes5Btn.FontWeight = defFontWeight;
                tbIes5Btn.Foreground = (Brush)Resources["ForeGroundMain"];
            }
            else if(BtnType == Ies5ButonType.Subject )
            {
                // Subject buttons are a small 66×26 rounded pill with 17-point text.
                bdrIes5Btn.CornerRadius = new CornerRadius(14, 14, 14, 14);
                bdrIes5Btn.BorderThickness = defBorderThickness;
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                bdrIes5Btn.HorizontalAlignment = defHorizontalAlignment;
                bdrIes5Btn.Width = 66;
                bdrIes5Btn.Height = 26;
                tbIes5Btn.FontSize = 17;
                tbIes5Btn.FontWeight = defFontWeight;
                tbIes5Btn.Foreground = (Brush)Resources["ForeGroundMain"];
            }
            else if (BtnType == Ies5ButonType.Confirm)
            {
                // Confirm buttons are 72×36 with a 5-unit corner radius and 17-point text.
                bdrIes5Btn.CornerRadius = new CornerRadius(5, 5, 5, 5);
                bdrIes5Btn.BorderThickness = defBorderThickness;
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                bdrIes5Btn.HorizontalAlignment = defHorizontalAlignment;
                bdrIes5Btn.Width = 72;
                bdrIes5Btn.Height = 36;
                tbIes5Btn.FontSize = 17;
                tbIes5Btn.FontWeight = defFontWeight;
                tbIes5Btn.Foreground = (Brush)Resources["ForeGroundMain"];
            }
            else
            {
                // Reached by Period and identical to the Class branch.
                bdrIes5Btn.CornerRadius = defCornerRadius;
                bdrIes5Btn.BorderThickness = defBorderThickness;
                bdrIes5Btn.Background = (Brush)Resources["BackGroundMain"];
                bdrIes5Btn.HorizontalAlignment = defHorizontalAlignment;
                bdrIes5Btn.Width = defWidth;
                bdrIes5Btn.Height = defHeight;
                tbIes5Btn.FontSize = defTextFontSize;
                tbIes5Btn.FontWeight = defFontWeight;
                tbIes5Btn.Foreground = (Brush)Resources["ForeGroundMain"];
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The event args carry only Name, so the receiver has to map the name back to its data
            // itself.
            IES5BtnEventArgs ie5Args = new IES5BtnEventArgs(this.Name);
            if (Click != null) Click.Invoke(sender, ie5Args);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hand cursor while the pointer is over the grid, and leaving restores the
            // arrow.
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
