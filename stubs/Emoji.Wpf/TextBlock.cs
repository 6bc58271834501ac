// Stand-in for Emoji.Wpf's TextBlock: the real control draws emoji as colour glyphs; this one is a
// plain WPF TextBlock that draws the text as it is.
namespace Emoji.Wpf;

public class TextBlock : System.Windows.Controls.TextBlock
{
}
