/*
 * Returns localized text for a key from the Resources text asset Strings, read into a dictionary
 * on the first call; an unknown key is returned as it is.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Localizator {
    private static Dictionary<string, string> m_strings;

    //строки из Resources/Strings: одна строка на ключ, "ключ=текст"
    public static string Get(string key)
    {
        if (m_strings == null) {
            m_strings = new Dictionary<string, string>();
            foreach (var line in Resources.Load<TextAsset>("Strings").text.Split('\n')) {
                // Split at the first '=' only; lines without one are skipped.
                var parts = line.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                    m_strings[parts[0].Trim()] = parts[1].Trim();
            }
        }

        string value;
        return m_strings.TryGetValue(key, out value) ? value : key;
    }
}
