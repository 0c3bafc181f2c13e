/*
 * Modal dialog that shows a picture code in a frame sized to the image; once it closes, Code holds
 * the typed text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OSD.Plugins.RapidshareCom {
  /// <summary>
  /// Shows the picture code and asks for it.
  /// </summary>
  public class FormCaptcha : Form {
    private readonly TextBox textCode = new TextBox();

    public FormCaptcha(Image image) {
      PictureBox picture = new PictureBox();
      Button buttonOK = new Button();

      Text = "Rapidshare.com - opište kód z obrázku";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MaximizeBox = false;
      MinimizeBox = false;

      picture.Image = image;
      // Layout follows the image, and the width is at least 215 so that the button fits beside the
      // box. A 100×40 image gives a 235×91 client area.
      picture.SetBounds(10, 10, image.Width, image.Height);
      textCode.SetBounds(10, image.Height + 20, 120, 20);
      buttonOK.Text = "OK";
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.SetBounds(140, image.Height + 18, 75, 23);
      ClientSize = new Size(Math.Max(image.Width, 215) + 20, image.Height + 51);

      Controls.AddRange(new Control[] { picture, textCode, buttonOK });
      AcceptButton = buttonOK;
      // The form disposes the image along with itself, so callers must not reuse it.
      Disposed += delegate { image.Dispose(); };
    }

    /// <summary>
    /// The code typed in
    /// </summary>
    public string Code {
      get { return textCode.Text; }
    }
  }
}
