namespace TORBENIX.GuiBasics
{
    /// <summary>
    /// Terms of the user's language, from the language file LanguageOptions reads.
    /// </summary>
    public static class Localize
    {
        public static string Term(string id)
        {
            return CrypTool.AppLogic.LanguageOptions.GetText(id);
        }
    }

    /// <summary>
    /// The alert form of the dialog; Dialog styles it lighter than the others.
    /// </summary>
    public class AlertDialogForm : Dialog
    {
        public AlertDialogForm(string title, string content, Icon icon) : base(title, content, icon)
        {
        }
    }
}
