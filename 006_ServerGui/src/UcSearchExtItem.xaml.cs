using Datafile;

namespace ServerGui
{
  /// <summary>
  /// One condition row of a saved search in UcSearchExtEdit.
  /// </summary>
  public partial class UcSearchExtItem
  {
    public UcSearchExtItem(UcSearchExtEdit parent, SearchItemParamObj searchTopic)
    {
      InitializeComponent();
      TextAndOr.Text = searchTopic.AndOr;
      TextSearchFor.Text = searchTopic.SearchFor;
      TextOperator.Text = (searchTopic.IsNot ?? "") + searchTopic.Operator;
      TextValue.Text = searchTopic.Value;
    }
  }
}
