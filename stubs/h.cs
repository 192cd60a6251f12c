// Stand-in for the table in which this assembly hides its own strings. Those strings
// are not part of this source and are not recovered: every id gives the same blank string.
namespace ECo8dAxFuP8Y8VDWW5
{
    /// <summary>
    /// Stand-in for the table of hidden strings.
    /// </summary>
    internal static class h
    {
        /// <summary>
        /// Gives a blank string, whatever the id.
        /// </summary>
        public static string Ygi2Fh0hm(int id)
        {
            return string.Empty;
        }
    }
}
