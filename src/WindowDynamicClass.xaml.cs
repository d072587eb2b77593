/*
 * A dialog that asks for a name for a dynamic class and offers group and member counts. The
 * constructor derives the member limit from the IES5 object. On load, the window fills localized
 * labels, adds confirm and cancel buttons, fills both combo boxes and focuses the name box.
 * Confirm stores the typed name in dynamicClassName and closes; cancel or exit clears it to an
 * empty string.
 */
using System;
using static HT_ARM.HiTeachMultiLang;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;

namespace HT_Mate
{
  /// <summary>
  /// WindowDynamicClass.xaml 的互動邏輯
  /// </summary>
  public partial class WindowDynamicClass : Window
  {
    #region private
    private int maxMbrs = 0;
    #endregion
    public string dynamicClassName = "";

    public WindowDynamicClass(IES5 ies5)
    {
      InitializeComponent();
      // Adds 20 of headroom above 100, otherwise uses a fixed 120; for example, 150 becomes 170
      // and 80 becomes 120.
      maxMbrs = ies5.maxMbrs;
      if (maxMbrs > 100) maxMbrs += 20;
      else maxMbrs = 120;

    }

    #region Window EventHandler

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      tbTitle.Text = mlARM.GetUIString("UISTRINGITEM005300"); //劇本集合分類器
      tbName.Text = mlARM.GetUIString("UISTRINGITEM005301"); //分類器名稱
      tbGroups.Text = mlARM.GetUIString("UISTRINGITEM005302"); //分類器組數
      tbMembers.Text = mlARM.GetUIString("UISTRINGITEM005303"); //分類器成員個數
      tbDesc.Text = mlARM.GetUIString("UISTRINGITEM005304"); //說明

      ucIES5ClassButton btnConfirm = new ucIES5ClassButton("btnConfirm",
                     "UISTRINGITEM001313", //"確定"
                     new RoutedEventHandler(btnConfirm_Click), ucIES5ClassButton.Ies5ButonType.Confirm);
      btnConfirm.Name = "btnConfirm";
      btnConfirm.isSelect = true;
      btnConfirm.Margin = new Thickness(12, 0, 0, 0);
      stkPnlConfirm.Children.Add(btnConfirm);


      ucIES5ClassButton btnCancel = new ucIES5ClassButton("btnCancel",
                     "UISTRINGITEM001312", //"取消"
                     new RoutedEventHandler(btnClose_Click), ucIES5ClassButton.Ies5ButonType.Confirm);
      btnCancel.Name = "btnCancel";
      btnCancel.Margin = new Thickness(12, 0, 0, 0);
      stkPnlConfirm.Children.Add(btnCancel);

      tbDynamicClassName.Text = mlARM.GetUIString("UISTRINGITEM005004");

      int maxGroups = 12;
      // Only an IES5 limit above 100 pushes maxMbrs past 120, so the group choice grows to 18.
      if(maxMbrs>120) maxGroups = 18;

      for (int i = 1; i <= maxGroups; i++)
      {
        cboGroup.Items.Add(i.ToString());
      }

      // Index 5 is "6"; it is always valid since the list has at least 12 entries.
      cboGroup.SelectedIndex = 5;

      // Steps of 10 up to maxMbrs: with 120 this gives 10 to 120 (12 items), and with 170 it gives
      // 17 items.
      for (int i = 10; i <= maxMbrs; i+=10)
      {
        cboMbrs.Items.Add(i.ToString());
      }

      // Index 4 selects "50".
      cboMbrs.SelectedIndex = 4;

      // Focus is queued at Render priority so it runs after the window has been laid out.
      Dispatcher.BeginInvoke((Action)(() =>
      {
        tbDynamicClassName.Focus();
      }),
      System.Windows.Threading.DispatcherPriority.Render);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
    }
    #endregion Window EventHandler

    #region EventHandler
    private void btnConfirm_Click(object sender, RoutedEventArgs e)
    {
      dynamicClassName = tbDynamicClassName.Text;
      Close();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      // An empty name marks that the dialog was cancelled.
      dynamicClassName = "";
      Close();
    }

    private void TextBlockExit_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      dynamicClassName = "";
      Close();
    }

    private void Grid_MouseEnter(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Hand;
    }

    private void Grid_MouseLeave(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Arrow;
    }

    private void Icon_MouseLeave(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Arrow;
    }

    private void Icon_MouseEnter(object sender, MouseEventArgs e)
    {
      Cursor = Cursors.Hand;
    }

    #endregion
  }
}
