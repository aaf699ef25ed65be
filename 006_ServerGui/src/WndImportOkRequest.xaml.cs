/*
 * Window that loads its markup and holds a public whereForQry string and a private newRecFile
 * string.
 */
using System;

namespace ServerGui
{
  public partial class WndImportOkRequest
  {
    private String newRecFile;

    public String whereForQry;

    public WndImportOkRequest()
    {
      InitializeComponent();
    }
  }
}
