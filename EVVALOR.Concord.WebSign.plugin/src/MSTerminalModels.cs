/*
 * Plain data holders: a passive terminal with retrieval code and group, a set of terminal numbers,
 * and a numbered terminal name.
 */
namespace EVVALOR.Concord.WebSign.plugin
{
    public class MSPassiveTerminal
    {
        public string RetrievalCode { get; set; }
        public int GroupNumber { get; set; }
        public string UrlParameters { get; set; } = string.Empty;
    }

    public class MultipleTerminalsModel
    {
        public int[] Terminals { get; set; }
        public string UrlParameters { get; set; } = string.Empty;
    }

    public class TerminalName
    {
        public int Number { get; set; }
        public string Name { get; set; }
    }
}
