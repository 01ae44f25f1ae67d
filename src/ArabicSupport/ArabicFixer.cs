/*
 * Prepares text for display by passing it, one line at a time, to ArabicFixerTool.FixLine, after
 * the chosen tashkeel and Hindu-number options are stored in that tool's static fields. The
 * overload with rtl false first splits the text on spaces and sends only runs of words without
 * cased letters to the fixer. Words with cased letters are left untouched between those runs.
 */
namespace ArabicSupport
{
    public class ArabicFixer
    {
        public static string Fix(string str)
        {
            return Fix(str, false, true);
        }

        public static string Fix(string str, bool rtl)
        {
            if (rtl) return Fix(str);

            string[] words = str.Split(' ');
            string finalString = string.Empty;
            string arabicString = string.Empty;
            foreach (var w in words)
            {
                // A word counts as cased text when its middle character, lowercased, is a
                // lowercase letter. For "abc" that is 'b', so it passes. Arabic letters and digits
                // have no case, so they stay in the pending run.
                if (w.Length > 0 && char.IsLower(w.ToLower()[w.Length / 2]))
                {
                    finalString += Fix(arabicString) + w + " ";
                    arabicString = string.Empty;
                }
                else
                    arabicString += w + " ";
            }
            if (arabicString != string.Empty)
                finalString += Fix(arabicString);

            return finalString;
        }

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            // These static options stay set on ArabicFixerTool and also apply to any later FixLine
            // call.
            ArabicFixerTool.showTashkeel = showTashkeel;
            ArabicFixerTool.useHinduNumbers = useHinduNumbers;
            
            if (str.Contains("\n"))
                str = str.Replace("\n", System.Environment.NewLine);

            // Each line is fixed on its own and the lines are rejoined with NewLine, so the line
            // order is kept.
            if (str.Contains(System.Environment.NewLine))
            {
                string[] stringSeparators = new string[] { System.Environment.NewLine };
                var lines = str.Split(stringSeparators, System.StringSplitOptions.None);
                if (lines.Length == 0)
                    return ArabicFixerTool.FixLine(str);

                if (lines.Length == 1)
                    return ArabicFixerTool.FixLine(str);

                string final = ArabicFixerTool.FixLine(lines[0]);
                if (lines.Length > 1)
                    for (int i = 1; i < lines.Length; i++)
                        final += System.Environment.NewLine + ArabicFixerTool.FixLine(lines[i]);

                return final;
            }

            return ArabicFixerTool.FixLine(str);
        }
    }
}
