/*
 * Defines an enum with two members, POST and GET.
 */
namespace Common
{
    public enum Method
    {
        /// <summary>
        /// POST comes first, so it equals 0 and is the default value.
        /// </summary>
        POST,
        GET,
    }
}
