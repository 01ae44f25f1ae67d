using System.Text;

public static class Util
{
    private const string Base62Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// Writes the value in base 62, most significant digit first, with the digits 0-9, A-Z, a-z.
    /// Zero is "0".
    /// </summary>
    public static string ULongToBase62String(ulong value)
    {
        if (value == 0)
        {
            return "0";
        }

        StringBuilder digits = new StringBuilder();

        while (value > 0)
        {
            digits.Insert(0, Base62Digits[(int)(value % 62)]);
            value /= 62;
        }

        return digits.ToString();
    }
}
