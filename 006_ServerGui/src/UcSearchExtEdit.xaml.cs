/*
 * Fills this editor from an existing search: it copies the checked flag and adds one
 * UcSearchExtItem per parameter, each in a new auto-height row at the bottom of GridSearchItems.
 */
using System.Windows;
using System.Windows.Controls;
using Datafile;

namespace ServerGui
{
  public partial class UcSearchExtEdit
  {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public UcSearchExtEdit()
    {
      InitializeComponent();
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public void LoadExistingSearch(SearchListItemObj extSearch)
    {
      IsChecked.IsChecked = extSearch.isChecked;

      foreach (var searchTopic in extSearch.siParams)
      {
        var newEnty = new UcSearchExtItem(this, searchTopic);
        // The row is added before SetRow, so Count - 1 is the new row: after two rows, it is index
        // 2.
        GridSearchItems.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
        Grid.SetRow(newEnty, GridSearchItems.RowDefinitions.Count - 1);
        GridSearchItems.Children.Add(newEnty);
      }
    }
  }
}
