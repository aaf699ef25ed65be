/*
 * Window that only loads its markup and keeps a reference to another Window.
 */
using System.Windows;

namespace ServerGui
{
  public partial class WndExternalCode
  {
    private Window _fromWindow;
    public WndExternalCode()
    {
      InitializeComponent();
    }
  }
}
