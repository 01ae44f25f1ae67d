// Arabic line fixer used by ArabicFixer: shapes Arabic letters into their joined presentation forms
// (isolated / final / initial / medial, lam-alef ligatures) and puts the line into visual order for a
// left-to-right text renderer.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    internal static class ArabicFixerTool
    {
        public static bool showTashkeel = false;
        public static bool useHinduNumbers = true;

        // Letter -> its isolated presentation form and how many forms follow from it, in the order
        // isolated, final, initial, medial: 1 = joins neither side, 2 = joins only the letter before it
        // (right-joining), 4 = joins both sides (dual-joining). Tatweel joins both sides and stays itself (0).
        private static readonly Dictionary<char, (char iso, int forms)> Letters = new Dictionary<char, (char, int)>
        {
            { '\u0621', ('\uFE80', 1) }, { '\u0622', ('\uFE81', 2) }, { '\u0623', ('\uFE83', 2) }, // ء آ أ
            { '\u0624', ('\uFE85', 2) }, { '\u0625', ('\uFE87', 2) }, { '\u0626', ('\uFE89', 4) }, // ؤ إ ئ
            { '\u0627', ('\uFE8D', 2) }, { '\u0628', ('\uFE8F', 4) }, { '\u0629', ('\uFE93', 2) }, // ا ب ة
            { '\u062A', ('\uFE95', 4) }, { '\u062B', ('\uFE99', 4) }, { '\u062C', ('\uFE9D', 4) }, // ت ث ج
            { '\u062D', ('\uFEA1', 4) }, { '\u062E', ('\uFEA5', 4) }, { '\u062F', ('\uFEA9', 2) }, // ح خ د
            { '\u0630', ('\uFEAB', 2) }, { '\u0631', ('\uFEAD', 2) }, { '\u0632', ('\uFEAF', 2) }, // ذ ر ز
            { '\u0633', ('\uFEB1', 4) }, { '\u0634', ('\uFEB5', 4) }, { '\u0635', ('\uFEB9', 4) }, // س ش ص
            { '\u0636', ('\uFEBD', 4) }, { '\u0637', ('\uFEC1', 4) }, { '\u0638', ('\uFEC5', 4) }, // ض ط ظ
            { '\u0639', ('\uFEC9', 4) }, { '\u063A', ('\uFECD', 4) }, { '\u0640', ('\u0640', 0) }, // ع غ ـ
            { '\u0641', ('\uFED1', 4) }, { '\u0642', ('\uFED5', 4) }, { '\u0643', ('\uFED9', 4) }, // ف ق ك
            { '\u0644', ('\uFEDD', 4) }, { '\u0645', ('\uFEE1', 4) }, { '\u0646', ('\uFEE5', 4) }, // ل م ن
            { '\u0647', ('\uFEE9', 4) }, { '\u0648', ('\uFEED', 2) }, { '\u0649', ('\uFEEF', 2) }, // ه و ى
            { '\u064A', ('\uFEF1', 4) },                                                           // ي
            { '\u067E', ('\uFB56', 4) }, { '\u0686', ('\uFB7A', 4) }, { '\u0698', ('\uFB8A', 2) }, // پ چ ژ
            { '\u06A9', ('\uFB8E', 4) }, { '\u06AF', ('\uFB92', 4) }, { '\u06CC', ('\uFBFC', 4) }, // ک گ ی
        };

        // Alef after lam -> isolated lam-alef ligature (the final form is the next code point).
        private static readonly Dictionary<char, char> LamAlef = new Dictionary<char, char>
        {
            { '\u0622', '\uFEF5' }, { '\u0623', '\uFEF7' }, { '\u0625', '\uFEF9' }, { '\u0627', '\uFEFB' },
        };

        public static string FixLine(string str)
        {
            if (string.IsNullOrEmpty(str)) return str;
            bool hasArabic = false;
            foreach (char c in str)
                if (IsRtl(c)) { hasArabic = true; break; }
            if (!hasArabic) return str;

            // Characters with the tashkeel that follows each of them (tashkeel never breaks a join).
            var bases = new List<char>();
            var marks = new List<string>();
            foreach (char c in str)
            {
                if ((c >= '\u064B' && c <= '\u0652') || c == '\u0670')
                {
                    if (!showTashkeel) continue;
                    if (bases.Count > 0) { marks[marks.Count - 1] += c; continue; }
                }
                bases.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
                marks.Add(string.Empty);
            }

            // Shaping, in logical order.
            var shaped = new List<string>();
            bool prevJoins = false; // the letter before joins towards this one
            for (int i = 0; i < bases.Count; i++)
            {
                char c = bases[i];
                if (!Letters.TryGetValue(c, out var letter))
                {
                    shaped.Add(c + marks[i]);
                    prevJoins = false;
                    continue;
                }
                bool hasNext = i + 1 < bases.Count;
                if (c == '\u0644' && hasNext && LamAlef.TryGetValue(bases[i + 1], out char ligature))
                {
                    shaped.Add((char)(ligature + (prevJoins ? 1 : 0)) + marks[i] + marks[i + 1]);
                    prevJoins = false;
                    i++;
                    continue;
                }
                bool nextJoins = hasNext && Letters.TryGetValue(bases[i + 1], out var next) && next.forms != 1;
                int form = 0;
                if (letter.forms == 4) form = prevJoins ? (nextJoins ? 3 : 1) : (nextJoins ? 2 : 0);
                else if (letter.forms == 2 && prevJoins) form = 1;
                shaped.Add((char)(letter.iso + form) + marks[i]);
                prevJoins = letter.forms == 4 || letter.forms == 0;
            }

            // Visual order: the line reversed, except that each run from a Latin letter or digit to the
            // last one before the next Arabic letter keeps its left-to-right order.
            var sb = new StringBuilder(str.Length);
            for (int i = shaped.Count - 1; i >= 0; i--)
            {
                if (!IsLtr(shaped[i][0]))
                {
                    sb.Append(Mirror(shaped[i]));
                    continue;
                }
                int start = i;
                for (int j = i - 1; j >= 0 && !IsRtl(shaped[j][0]); j--)
                    if (IsLtr(shaped[j][0])) start = j;
                for (int k = start; k <= i; k++) sb.Append(shaped[k]);
                i = start;
            }
            return sb.ToString();
        }

        private static bool IsRtl(char c)
        {
            return ((c >= '\u0600' && c <= '\u06FF') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
                && !char.IsDigit(c);
        }

        private static bool IsLtr(char c)
        {
            return char.IsDigit(c) || (char.IsLetter(c) && !IsRtl(c));
        }

        // Brackets read right to left are drawn mirrored.
        private static string Mirror(string s)
        {
            const string pairs = "()[]{}<>";
            int k = s.Length == 1 ? pairs.IndexOf(s[0]) : -1;
            return k < 0 ? s : pairs[k ^ 1].ToString();
        }
    }
}
