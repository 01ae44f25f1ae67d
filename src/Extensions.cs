public static class Extensions
{
    /// <summary>
    /// True when the array holds the value.
    /// </summary>
    public static bool Contains(this int[] array, int value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == value)
            {
                return true;
            }
        }

        return false;
    }
}
