namespace SYLELIN.SDOCT.Calibration.Common
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Asks the user which of several connected power meters to use. The rows are the meters'
  /// addresses; selectionIndex is the chosen row (the first one unless the user picks another).
  /// </summary>
  public class SelectPM : Form
  {
    public int selectionIndex = 0;

    private readonly ListBox listPM = new ListBox();
    private readonly Button buttonOK = new Button();

    public SelectPM(string[] items, string description)
    {
      Text = "Select Power Meter";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MinimizeBox = MaximizeBox = false;
      ClientSize = new System.Drawing.Size(260, 200);

      Label label = new Label { Text = description, Left = 10, Top = 10, Width = 240 };
      listPM.SetBounds(10, 35, 240, 120);
      // Rows past the meters found are empty (null) and are not shown.
      foreach (string item in items)
      {
        if (item != null)
        {
          listPM.Items.Add(item);
        }
      }
      if (listPM.Items.Count > 0)
      {
        listPM.SelectedIndex = 0;
      }
      listPM.DoubleClick += (s, e) => buttonOK.PerformClick();

      buttonOK.SetBounds(170, 165, 80, 25);
      buttonOK.Text = "OK";
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.Click += (s, e) => { selectionIndex = Math.Max(0, listPM.SelectedIndex); };
      AcceptButton = buttonOK;

      Controls.AddRange(new Control[] { label, listPM, buttonOK });
    }
  }
}
