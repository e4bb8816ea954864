// Replacement for Microsoft.International.Converters.PinYinConverter.ChineseChar (ChnCharInfo is
// not served by any registry here). The Mandarin readings come from the Unihan database of
// Debian's unicode-data package (field kMandarin), read once through SharpZipLib's BZip2.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        private const string UnihanReadingsFile = "/usr/share/unicode/Unihan_Readings.txt.bz2";

        private static Dictionary<char, string[]> _readings;
        private static readonly object _lock = new object();

        /// <summary>Throws ArgumentException for a character that has no Mandarin reading.</summary>
        public ChineseChar(char ch)
        {
            string[] pinyins;
            if (!Readings().TryGetValue(ch, out pinyins))
                throw new ArgumentException("Not a Chinese character with a known reading: " + ch);
            Pinyins = new ReadOnlyCollection<string>(pinyins);
        }

        /// <summary>The readings in upper case with the tone digit last (5 for the neutral tone), ü as V: 中 gives ZHONG1.</summary>
        public ReadOnlyCollection<string> Pinyins { get; private set; }

        private static Dictionary<char, string[]> Readings()
        {
            lock (_lock)
            {
                if (_readings != null)
                    return _readings;
                var readings = new Dictionary<char, string[]>();
                using (var reader = new StreamReader(new BZip2InputStream(File.OpenRead(UnihanReadingsFile)), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] fields = line.Split('\t');
                        if (fields.Length < 3 || fields[1] != "kMandarin")
                            continue;
                        int code = int.Parse(fields[0].Substring(2), NumberStyles.HexNumber);
                        if (code > 0xFFFF)
                            continue;
                        readings[(char)code] = Array.ConvertAll(fields[2].Split(' '), ToNumbered);
                    }
                }
                return _readings = readings;
            }
        }

        /// <summary>zhōng → ZHONG1, lǜ → LV4, ma → MA5.</summary>
        private static string ToNumbered(string reading)
        {
            int tone = 5;
            var letters = new StringBuilder();
            foreach (char c in reading.Normalize(NormalizationForm.FormD))
            {
                switch (c)
                {
                    case '\u0304': tone = 1; break;
                    case '\u0301': tone = 2; break;
                    case '\u030C': tone = 3; break;
                    case '\u0300': tone = 4; break;
                    case '\u0308': letters[letters.Length - 1] = 'v'; break;
                    default: letters.Append(c); break;
                }
            }
            return letters.ToString().ToUpperInvariant() + tone;
        }
    }
}
