/*
 * Maps a lowercase file extension to a ColorCode language and renders text as one WPF paragraph
 * per line, built from runs coloured by ColorCode's default light style dictionary. SetLanguage
 * stores the language on the editor and assigns the editor's own text back to it, which runs the
 * setter and so Format again under the new language. Format turns CRLF into LF and hands the text
 * to a new RunColorizer. For a language, ColorCode's parser calls back into Write, which walks the
 * scopes recursively so that a nested scope keeps the outer style unless it has one of its own.
 */
using ColorCode;
using ColorCode.Parsing;
using ColorCode.Styling;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Style = ColorCode.Styling.Style;

namespace MarkupCustom.Services;
/// <summary>
/// Picks a ColorCode language by file extension and turns text into WPF paragraphs coloured with
/// ColorCode's default light styles.
/// </summary>
public static class SyntaxHighlightService
{
    private static readonly Dictionary<string, ILanguage> s_languages = new()
    {
        [".md"] = Languages.Markdown,
        [".markdown"] = Languages.Markdown,
        [".cs"] = Languages.CSharp,
        [".xml"] = Languages.Xml,
        [".xaml"] = Languages.Xml,
        [".html"] = Languages.Html,
        [".htm"] = Languages.Html,
        [".css"] = Languages.Css,
        [".js"] = Languages.JavaScript,
        [".ts"] = Languages.Typescript,
        [".json"] = Languages.FindById("json"),
        [".py"] = Languages.Python,
        [".sql"] = Languages.Sql,
        [".ps1"] = Languages.PowerShell,
        [".java"] = Languages.Java,
        [".cpp"] = Languages.Cpp,
        [".h"] = Languages.Cpp,
        [".php"] = Languages.Php,
    };

    /// <summary>Lowercase extensions, with the dot, that have a language.</summary>
    public static IReadOnlyCollection<string> FileExtensions => s_languages.Keys;

    /// <summary>
    /// An extension without a language, whatever its case, leaves the editor plain.
    /// </summary>
    public static Task SetLanguage(EditorTextBox editor, string extension)
    {
        // An extension with no entry gives null, so ".TXT" becomes ".txt", finds nothing, and the
        // editor shows plain runs.
        editor.CodeLanguage = s_languages.GetValueOrDefault(extension.ToLowerInvariant());
        // The getter trims the CRLF that the last paragraph adds, so reading and writing back the
        // same text does not add an empty line each time.
        editor.Text = editor.Text;
        return Task.CompletedTask;
    }

    /// <summary>
    /// One paragraph a line; a null language gives plain runs.
    /// </summary>
    internal static List<Paragraph> Format(string text, ILanguage? language)
    {
        // Add splits only on LF, so a CRLF line would otherwise keep a stray CR in its run. A new
        // colorizer is needed on each call because its paragraph list only grows.
        return new RunColorizer().Format(text.Replace("\r\n", "\n"), language);
    }

    private sealed class RunColorizer : CodeColorizerBase
    {
        /// <summary>
        /// Starting with one paragraph gives Add a last paragraph to append to, and gives empty
        /// text one paragraph.
        /// </summary>
        private readonly List<Paragraph> _paragraphs = new() { NewParagraph() };

        // A null parser makes ColorCode use its own.
        public RunColorizer() : base(StyleDictionary.DefaultLight, null) { }

        public List<Paragraph> Format(string text, ILanguage? language)
        {
            if (language == null)
                Add(text, null);
            else
                languageParser.Parse(text, language, Write);
            return _paragraphs;
        }

        protected override void Write(string parsedSourceCode, IList<Scope> scopes)
        {
            // Scope indexes point into the whole parsed string, so the walk starts over all of it
            // with no inherited style.
            Write(parsedSourceCode, 0, parsedSourceCode.Length, scopes, null);
        }

        private void Write(string text, int start, int end, IEnumerable<Scope> scopes, Style? style)
        {
            int position = start;
            // The gaps before, between and after the scopes get the outer style. For example,
            // scopes 2..5 and 8..9 in a 12-character range leave 0..2, 5..8 and 9..12 in the outer
            // style.
            foreach (var scope in scopes.OrderBy(s => s.Index))
            {
                Add(text[position..scope.Index], style);
                // A scope name that is not in the dictionary leaves scopeStyle null, so the
                // enclosing style carries through.
                Styles.TryGetValue(scope.Name, out var scopeStyle);
                Write(text, scope.Index, scope.Index + scope.Length, scope.Children, scopeStyle ?? style);
                position = scope.Index + scope.Length;
            }
            Add(text[position..end], style);
        }

        private void Add(string text, Style? style)
        {
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // The first piece joins the current last paragraph, so separate calls for one line
                // end up in one paragraph, and each LF starts a new one. For example, "a\nb" adds
                // one paragraph, before "b".
                if (i > 0)
                    _paragraphs.Add(NewParagraph());
                // An empty piece, such as the one between two LFs, still gets its paragraph above
                // but adds no run.
                if (lines[i].Length == 0)
                    continue;

                var run = new Run(lines[i]);
                // An empty or missing colour leaves the run's brush unset, so the editor's default
                // shows.
                if (!string.IsNullOrEmpty(style?.Foreground))
                    run.Foreground = ToBrush(style.Foreground);
                if (!string.IsNullOrEmpty(style?.Background))
                    run.Background = ToBrush(style.Background);
                if (style?.Bold == true)
                    run.FontWeight = FontWeights.Bold;
                if (style?.Italic == true)
                    run.FontStyle = FontStyles.Italic;
                _paragraphs[^1].Inlines.Add(run);
            }
        }

        private static Paragraph NewParagraph() => new() { Margin = new Thickness(0) };

        /// <summary>
        /// ConvertFromString throws on a string it cannot parse as a colour.
        /// </summary>
        private static Brush ToBrush(string color) => (Brush)new BrushConverter().ConvertFromString(color)!;
    }
}
