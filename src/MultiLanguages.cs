/*
 * Base of the library entries that carry a name in several languages (objects, categories,
 * colours, textures, materials, stairs). Texts are stored by language code; GetText falls back to
 * the text marked as default, then to English, then to any text, so a missing translation still
 * shows a name.
 */
using System.Collections.Generic;

public class MultiLanguages
{
    protected Dictionary<string, string> _texts = new Dictionary<string, string>();

    protected string _defaultLanguage;

    public MultiLanguages()
    {
    }

    public void AddText(string lang, string text, bool isDefault = false)
    {
        if (lang == null)
        {
            lang = "";
        }

        lang = lang.ToLowerInvariant();
        _texts[lang] = text ?? "";

        if (isDefault || _defaultLanguage == null)
        {
            _defaultLanguage = lang;
        }
    }

    public string GetText(string lang)
    {
        string key = (lang ?? "").ToLowerInvariant();
        if (_texts.TryGetValue(key, out string text))
        {
            return text;
        }

        // Spanish is saved as "sp" by the language panels while catalogues use the ISO code.
        if (key == "sp" && _texts.TryGetValue("es", out text))
        {
            return text;
        }

        if (key == "es" && _texts.TryGetValue("sp", out text))
        {
            return text;
        }

        if (_defaultLanguage != null && _texts.TryGetValue(_defaultLanguage, out text))
        {
            return text;
        }

        if (_texts.TryGetValue("en", out text))
        {
            return text;
        }

        foreach (string value in _texts.Values)
        {
            return value;
        }

        return "";
    }
}
