/*
 * Holds one parsed name's parts; the constructor sets each to an empty string, so parts the parser
 * never fills read as empty, not null.
 */
namespace Parsers
{
    public class Name
    {
        public Name()
        {
            Title = string.Empty;
            First = string.Empty;
            Middle = string.Empty;
            Last = string.Empty;
            Suffix = string.Empty;
        }

        public string Title { get; set; }
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        public string Suffix { get; set; }
    }
}
