/*
 * Hooks a window into the Win32 clipboard viewer chain and raises ClipboardChanged whenever the
 * clipboard content changes. The constructor joins the chain and keeps the handle of the next
 * viewer. The owning window must pass its messages to CheckWndProc, which handles the change and
 * chain messages and forwards them along the chain. Dispose takes the window back out using the
 * stored next handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OSD.Program
{
  public class ClipboardWatchDog : IDisposable
  {
    private readonly IntPtr windowHandle;
    private IntPtr nextClipboardViewer;

    #region DLLImport
    [DllImport("User32.dll")]
    private static extern int SetClipboardViewer(int hWndNewViewer);

    [DllImport("User32.dll", CharSet = CharSet.Auto)]
    private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
    #endregion 

    public ClipboardWatchDog(IntPtr windowHandle)
    {
      this.windowHandle = windowHandle;
      // SetClipboardViewer returns the previous head of the chain, which is the viewer this window
      // must forward clipboard messages to.
      nextClipboardViewer = (IntPtr)SetClipboardViewer((int)windowHandle);
    }

    public void Dispose()
    {
      ChangeClipboardChain(windowHandle, nextClipboardViewer);
    }

    #region Events

    public event EventHandler ClipboardChanged;

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns true only for the two clipboard chain messages, so the caller can skip its own
    /// handling of them.
    /// </summary>
    public bool CheckWndProc(ref Message m)
    {
      switch (m.Msg)
      {
        // WM_DRAWCLIPBOARD
        case 0x0308:
          OnClipboardChanged();
          SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
          return true;
        // WM_CHANGECBCHAIN
        case 0x030D:
          // When the next viewer leaves the chain, its successor in LParam takes its place; any
          // other removal notice is passed on.
          if (m.WParam == nextClipboardViewer)
            nextClipboardViewer = m.LParam;
          else
            SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
          return true;
      }
      return false;
    }

    #endregion

    #region Protected Methods

    protected virtual void OnClipboardChanged()
    {
      if (ClipboardChanged != null)
        ClipboardChanged(this, null);
    }

    #endregion
  }
}
