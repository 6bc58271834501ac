using System.Windows.Controls;

namespace MarkupCustom;
/// <summary>
/// A label that shows an emoji as its content.
/// </summary>
public interface IEmojiLabel
{
    object Content { get; set; }
}

public class EmojiLabel : Label, IEmojiLabel
{
}
