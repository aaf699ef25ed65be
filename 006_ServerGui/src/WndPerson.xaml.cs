/*
 * Window that opens with a placeholder person image from the application resources, modify mode
 * off and no Enter key recorded.
 */
using System;
using System.Windows.Media.Imaging;

namespace ServerGui
{
  public partial class WndPerson
  {
    private bool wasEnterKey;
    private int newPersonId;
    private bool _suppressModification;

    public WndPerson()
    {
      InitializeComponent();
      ImageThumbnail.Source = new BitmapImage(new Uri("pack://application:,,,/Images/NoPicPerson.png", UriKind.Absolute));
      wasEnterKey = false;
      modifyMode = false;
    }

    public bool modifyMode
    {
      get;
      set;
    }
  }
}
