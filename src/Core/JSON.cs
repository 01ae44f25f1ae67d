/*
 * Builds the text of a flat JSON object in a StringBuilder that starts as "{}", inserting each
 * key/value pair just before the closing brace. isFirst decides whether a comma is inserted ahead
 * of the pair, so pairs come out as {"a":1,"b":2}. The float and double overloads format with the
 * invariant culture so the decimal separator is always '.', whatever the device culture.
 */
using System.Globalization;
using System.Text;

namespace Core
{
    /// <summary>
    /// Used to create JSON object for sending
    /// </summary>
    public class JSON
    {
        private StringBuilder JSONString = new StringBuilder();
        /// <summary>
        /// True until the first pair is written; from then on every Append puts a comma before its
        /// pair.
        /// </summary>
        private bool isFirst = true;

        public JSON()
        {
            JSONString.Append("{}");
        }

        public void Append(string key, int value)
        {
            if (isFirst)
                isFirst = false;
            else
                JSONString.Insert(JSONString.Length - 1, ",");
            // Length - 1 is the index of the closing brace, so inserting there keeps the brace
            // last; e.g. on {"a":1}, appending ("b", 2) first inserts "," and then "b":2, giving
            // {"a":1,"b":2}.
            JSONString.Insert(JSONString.Length - 1, new StringBuilder().AppendFormat("\"{0}\":{1}", key, value).ToString());
        }

        public void Append(string key, long value)
        {
            if (isFirst)
                isFirst = false;
            else
                JSONString.Insert(JSONString.Length - 1, ",");
            JSONString.Insert(JSONString.Length - 1, new StringBuilder().AppendFormat("\"{0}\":{1}", key, value).ToString());
        }

        public void Append(string key, float value)
        {
            if (isFirst)
                isFirst = false;
            else
                JSONString.Insert(JSONString.Length - 1, ",");
            JSONString.Insert(JSONString.Length - 1, new StringBuilder().AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}", key, value).ToString());
        }

        public void Append(string key, double value)
        {
            if (isFirst)
                isFirst = false;
            else
                JSONString.Insert(JSONString.Length - 1, ",");
            JSONString.Insert(JSONString.Length - 1, new StringBuilder().AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}", key, value).ToString());
        }
    }
}
