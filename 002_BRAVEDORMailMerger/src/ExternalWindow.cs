/*
 * Wraps a raw native window handle as an IWin32Window, so WinForms calls that take an owner window
 * can accept it.
 */
using System;
using System.Windows.Forms;

namespace BRAVEDORMailMerger
{
  [Serializable]
  public class ExternalWindow : IWin32Window
  {
    private IntPtr handle;
    public ExternalWindow(IntPtr handle)
    {
      this.handle = handle;
    }

    public IntPtr Handle
    {
        get
        {
            return handle;
        }    
    }
  }
}
