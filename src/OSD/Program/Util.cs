/*
 * Helpers for the forms: one formats byte counts with binary units, one moves controls onto the
 * system dialog font, and one builds an owner-drawn ListView whose last column is drawn by a
 * supplied renderer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using BrightIdeasSoftware;

namespace OSD.Program
{
  public static class Util
  {
    const long GB = 1073741824;
    const long KB = 1024;
    const long MB = 1048576;
    const long TB = 1099511627776;

    public static string SizeFormat(long size)
    {
      float s = size;

      // The tests are strict, so exactly 1024 prints "1024 B" while 1536 gives 1536 / 1024 = "1.5
      // KB"; the decimal separator follows the current culture.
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

    public static void SetSystemFont(Control.ControlCollection controls)
    {
      foreach (Control item in controls)
      {
        // Controls at the default font size take the dialog font's size, and others keep their
        // own; the style is kept either way, and only the given collection is changed, not nested
        // controls.
        if (Control.DefaultFont.Size == item.Font.Size)
          item.Font = new Font(SystemFonts.DialogFont.FontFamily, SystemFonts.DialogFont.Size, item.Font.Style);
        else
          item.Font = new Font(SystemFonts.DialogFont.FontFamily, item.Font.Size, item.Font.Style);
      }
    }

    /// <summary>
    /// A details list named "listView", one row selected at a time. Its last column is drawn by
    /// the renderer from the aspect that aspectOf gives for the row's Tag; the others as usual.
    /// </summary>
    public static ListView CreateRenderedList(BaseRenderer renderer, Func<object, object> aspectOf)
    {
      ListView list = new ListView();
      list.Name = "listView";
      list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      list.View = View.Details;
      list.FullRowSelect = true;
      list.HideSelection = false;
      list.MultiSelect = false;
      list.OwnerDraw = true;
      list.DrawColumnHeader += delegate(object sender, DrawListViewColumnHeaderEventArgs e) { e.DrawDefault = true; };
      list.DrawSubItem += delegate(object sender, DrawListViewSubItemEventArgs e)
      {
        if (e.ColumnIndex < list.Columns.Count - 1)
        {
          e.DrawDefault = true;
          return;
        }
        // One renderer serves every row, so its Aspect is set from the row's Tag right before each
        // Render call.
        renderer.Aspect = aspectOf(e.Item.Tag);
        renderer.Render(e.Graphics, e.Bounds);
      };
      return list;
    }
  }
}
