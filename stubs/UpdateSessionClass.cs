// Stand-in for the Windows Update Agent, built off Windows in place of the COM class in
// src/WUApiLib/UpdateSessionClass.cs. Its updates are the lines of the text file that the
// environment variable WUA_UPDATES names, one update a line, tab-separated: title, KB article IDs
// (digits only, comma-separated), IsInstalled (0 or 1), IsHidden (0 or 1).
namespace WUApiLib
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    public class UpdateSessionClass : UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher() => new UpdateSearcher();
    }

    class UpdateSearcher : IUpdateSearcher
    {
        /// <summary>
        /// Returns the updates that meet every term. The terms are joined by And, and each is
        /// IsInstalled=0|1 or IsHidden=0|1; any other term throws, as the agent does
        /// (WU_E_INVALID_CRITERIA).
        /// </summary>
        public ISearchResult Search(string criteria)
        {
            var terms = Regex.Split(criteria.Trim(), @"\s+And\s+").Select(term =>
            {
                var match = Regex.Match(term, @"^(IsInstalled|IsHidden)=([01])$");
                if (!match.Success)
                {
                    throw new COMException($"Invalid criteria: {term}", unchecked((int)0x80240032));
                }
                return new { Field = match.Groups[1].Value == "IsInstalled" ? 2 : 3, Value = match.Groups[2].Value };
            }).ToList();

            string file = Environment.GetEnvironmentVariable("WUA_UPDATES") ?? throw new InvalidOperationException("WUA_UPDATES is not set");
            var updates = File.ReadAllLines(file)
                .Select((line, index) => new { Fields = line.Split('\t'), Index = index })
                .Where(u => terms.All(t => u.Fields[t.Field] == t.Value))
                .Select(u => new Update(file, u.Index, u.Fields))
                .ToList();
            return new SearchResult { Updates = new Collection(updates) };
        }
    }

    class SearchResult : ISearchResult
    {
        public UpdateCollection Updates { get; set; }
    }

    class Update : IUpdate
    {
        readonly string _file;
        readonly int _index;
        readonly string[] _fields;

        public Update(string file, int index, string[] fields)
        {
            _file = file;
            _index = index;
            _fields = fields;
        }

        public string Title => _fields[0];

        public StringCollection KBArticleIDs => new Collection(_fields[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// Setting the flag writes it back to the file at once.
        /// </summary>
        public bool IsHidden
        {
            get => _fields[3] == "1";
            set
            {
                _fields[3] = value ? "1" : "0";
                var lines = File.ReadAllLines(_file);
                lines[_index] = string.Join("\t", _fields);
                File.WriteAllLines(_file, lines);
            }
        }
    }

    class Collection : UpdateCollection, StringCollection
    {
        readonly IEnumerable _items;

        public Collection(IEnumerable items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
