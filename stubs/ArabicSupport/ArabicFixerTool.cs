// Stand-in for the ArabicSupport library's line fixer (ArabicFixerTool), which the game's ArabicFixer calls:
// it shapes Arabic letters into their joined presentation forms (isolated / final / initial / medial, lam-alef
// ligatures) and puts the line into visual order for a left-to-right text renderer, Latin runs kept in theirs.
// Tashkeel is dropped unless showTashkeel; digits become Arabic-Indic when useHinduNumbers.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixerTool
    {
        public static bool showTashkeel = false;
        public static bool useHinduNumbers = true;

        // Letter -> its isolated presentation form and how many forms follow from it, in the order
        // isolated, final, initial, medial: 1 = joins neither side, 2 = joins only the letter before it
        // (right-joining), 4 = joins both sides (dual-joining).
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
            { '\u0639', ('\uFEC9', 4) }, { '\u063A', ('\uFECD', 4) }, { '\u0641', ('\uFED1', 4) }, // ع غ ف
            { '\u0642', ('\uFED5', 4) }, { '\u0643', ('\uFED9', 4) }, { '\u0644', ('\uFEDD', 4) }, // ق ك ل
            { '\u0645', ('\uFEE1', 4) }, { '\u0646', ('\uFEE5', 4) }, { '\u0647', ('\uFEE9', 4) }, // م ن ه
            { '\u0648', ('\uFEED', 2) }, { '\u0649', ('\uFEEF', 2) }, { '\u064A', ('\uFEF1', 4) }, // و ى ي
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

            var chars = new List<char>();
            foreach (char c in str)
            {
                if (!showTashkeel && ((c >= '\u064B' && c <= '\u0652') || c == '\u0670')) continue;
                chars.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }

            // Shaping, in logical order.
            var shaped = new List<char>();
            bool prevJoins = false; // the letter before joins towards this one
            for (int i = 0; i < chars.Count; i++)
            {
                char c = chars[i];
                if (!Letters.TryGetValue(c, out var letter))
                {
                    shaped.Add(c);
                    prevJoins = false;
                    continue;
                }
                bool hasNext = i + 1 < chars.Count;
                if (c == '\u0644' && hasNext && LamAlef.TryGetValue(chars[i + 1], out char ligature))
                {
                    shaped.Add((char)(ligature + (prevJoins ? 1 : 0)));
                    prevJoins = false;
                    i++;
                    continue;
                }
                bool nextJoins = hasNext && Letters.TryGetValue(chars[i + 1], out var next) && next.forms != 1;
                int form = 0;
                if (letter.forms == 4) form = prevJoins ? (nextJoins ? 3 : 1) : (nextJoins ? 2 : 0);
                else if (letter.forms == 2 && prevJoins) form = 1;
                shaped.Add((char)(letter.iso + form));
                prevJoins = letter.forms == 4;
            }

            // Visual order: the line reversed, except that each run from a Latin letter or digit to the
            // last one before the next Arabic letter keeps its left-to-right order.
            var sb = new StringBuilder(str.Length);
            for (int i = shaped.Count - 1; i >= 0; i--)
            {
                if (!IsLtr(shaped[i]))
                {
                    sb.Append(shaped[i]);
                    continue;
                }
                int start = i;
                for (int j = i - 1; j >= 0 && !IsRtl(shaped[j]); j--)
                    if (IsLtr(shaped[j])) start = j;
                for (int k = start; k <= i; k++) sb.Append(shaped[k]);
                i = start;
            }
            return sb.ToString();
        }

        private static bool IsRtl(char c)
        {
            return ((c >= '\u0600' && c <= '\u06FF') || (c >= '\uFE70' && c <= '\uFEFF')) && !char.IsDigit(c);
        }

        private static bool IsLtr(char c)
        {
            return char.IsDigit(c) || (char.IsLetter(c) && !IsRtl(c));
        }
    }
}
