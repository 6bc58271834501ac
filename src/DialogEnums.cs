/*
 * Choices that set the folder dialog's mode: open or save, and a local or cloud source.
 */
namespace MarkupCustom;
public enum DialogAction
{
    Open = 0,
    Save = 1,
}

public enum DialogSource
{
    Local = 0,
    Cloud = 1,
}
