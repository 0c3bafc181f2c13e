using System.Windows.Forms;
using System.Drawing;

namespace OSD.Program
{
  public static class Util
  {
    const long GB = 1073741824;
    const long KB = 1024;
    const long MB = 1048576;
    const long TB = 1099511627776;

    /// <summary>
    /// Thresholds use binary units and strict greater-than: 1024 prints "1024 B" and 1536 prints
    /// "1.5 KB".
    /// </summary>
    public static string SizeFormat(long size)
    {
      float s = size;

      if (size > TB)
        return string.Format("{0:0.0} TB", s / TB);

      if (size > GB)
        return string.Format("{0:0.0} GB", s / GB);

      if (size > MB)
        return string.Format("{0:0.0} MB", s / MB);

      if (size > KB)
        return string.Format("{0:0.0} KB", s / KB);

      return string.Format("{0} B", size);
    }

    /// <summary>
    /// Controls left at the default font size take the dialog font size as well; the others keep
    /// their own size and only change family.
    /// </summary>
    public static void SetSystemFont(Control.ControlCollection controls)
    {
      foreach (Control item in controls)
      {
        if (Control.DefaultFont.Size == item.Font.Size)
          item.Font = new Font(SystemFonts.DialogFont.FontFamily, SystemFonts.DialogFont.Size, item.Font.Style);
        else
          item.Font = new Font(SystemFonts.DialogFont.FontFamily, item.Font.Size, item.Font.Style);
      }
    }
  }
}
