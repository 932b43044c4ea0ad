using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The game's text, one plain file a culture in the strings folder beside the game: a line
/// KEY=text, with \n for a line break; lines starting with # are comments. Each file names its
/// language under LANGUAGE_NAME.
/// </summary>
public static class StringTable {
    static List<LocTriplet> entries;
    static string[] cultures;
    static string[] cultureNames;

    static string Folder() {
        return Path.Combine(AppContext.BaseDirectory, "strings");
    }

    public static int GetSupportedCultures() {
        if (cultures == null) {
            string[] files = Directory.GetFiles(Folder(), "*.txt");
            Array.Sort(files, StringComparer.Ordinal);
            cultures = new string[files.Length];
            cultureNames = new string[files.Length];
            for (int i = 0; i < files.Length; i++) {
                cultures[i] = Path.GetFileNameWithoutExtension(files[i]);
                cultureNames[i] = cultures[i];
                foreach (string line in File.ReadLines(files[i])) {
                    if (line.StartsWith("LANGUAGE_NAME=")) {
                        cultureNames[i] = line.Substring("LANGUAGE_NAME=".Length);
                        break;
                    }
                }
            }
        }
        return cultures.Length;
    }

    public static string GetCultureCode(int i) {
        GetSupportedCultures();
        return cultures[i];
    }

    public static string GetCultureName(int i) {
        GetSupportedCultures();
        return cultureNames[i];
    }

    /// <summary>
    /// Loads the culture's strings. A culture without a file falls back to English, or to the
    /// first culture there is, and culture is set to the one loaded.
    /// </summary>
    public static void LoadCulture(ref string culture) {
        GetSupportedCultures();
        if (Array.IndexOf(cultures, culture) < 0) {
            culture = Array.IndexOf(cultures, "en") >= 0 ? "en" : cultures[0];
        }

        entries = new List<LocTriplet>();
        foreach (string line in File.ReadLines(Path.Combine(Folder(), culture + ".txt"))) {
            int eq = line.IndexOf('=');
            if (line.StartsWith("#") || eq <= 0) {
                continue;
            }
            entries.Add(new LocTriplet(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Replace("\\n", "\n")));
        }
    }

    static LocTriplet Find(string id) {
        if (entries == null) {
            string culture = "en";
            LoadCulture(ref culture);
        }
        int hash = UnityEngine.Animator.StringToHash(id);
        foreach (LocTriplet t in entries) {
            if (t.Matches(hash)) {
                return t;
            }
        }
        return null;
    }

    public static bool Exists(string id) {
        return Find(id) != null;
    }

    /// <summary>
    /// The text for id; a missing key shows as the key itself.
    /// </summary>
    public static string Get(string id) {
        LocTriplet t = Find(id);
        return t != null ? t.GetString() : id;
    }
}
