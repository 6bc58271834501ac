using ColorCode;
using MarkupCustom.Services;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MarkupCustom;
/// <summary>
/// A RichTextBox read and written as plain text, so that SyntaxHighlightService can colour it.
/// </summary>
public class EditorTextBox : RichTextBox
{
    /// <summary>The language that Text is coloured in; null shows it plain.</summary>
    public ILanguage? CodeLanguage { get; set; }

    public string Text
    {
        get
        {
            // The last paragraph ends in a line break that the text itself does not have.
            string text = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
            return text.EndsWith("\r\n") ? text[..^2] : text;
        }
        set
        {
            Document.Blocks.Clear();
            Document.Blocks.AddRange(SyntaxHighlightService.Format(value, CodeLanguage));
        }
    }
}
