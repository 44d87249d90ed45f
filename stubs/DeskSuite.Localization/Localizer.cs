// Stand-in for the maker's DeskSuite.Localization library, which is not served: a string table
// looked up by key in the current culture. The app hands it its tables through Localizer.Load.
using System.Globalization;

namespace DeskSuite.Localization
{
    public class Localizer
    {
        private readonly Dictionary<string, IReadOnlyDictionary<string, string>> _tables = new(StringComparer.OrdinalIgnoreCase);

        public static Localizer Current { get; } = new();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>Registers the string table of one language (its two-letter ISO name).</summary>
        public static void Load(string language, IReadOnlyDictionary<string, string> table) => Current._tables[language] = table;

        /// <summary>The value of the key in the current culture's language; the key itself when it has none.</summary>
        public string this[string key] =>
            _tables.TryGetValue(Culture.TwoLetterISOLanguageName, out var table) && table.TryGetValue(key, out var value)
                ? value
                : key;
    }
}

namespace DeskSuite.Localization.Avalonia
{
    /// <summary>XAML markup extension: {l:T Key} gives the key's text in the current language.</summary>
    public class T
    {
        public T() { }

        public T(string key) => Key = key;

        public string Key { get; set; } = string.Empty;

        public object ProvideValue(IServiceProvider serviceProvider) => Localizer.Current[Key];
    }

    public class TranslationSource
    {
        public static TranslationSource Instance { get; } = new();

        public string this[string key] => Localizer.Current[key];
    }
}
