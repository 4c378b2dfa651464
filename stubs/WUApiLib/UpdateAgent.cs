/*
 * Stand-in for the Windows Update agent, the COM server behind UpdateSession, which runs only on
 * Windows. Its update list is the JSON file named by the environment variable WUA_UPDATES_FILE:
 * an array of updates, each an object of IUpdate property names and values, e.g.
 *   {"UpdateID": "...", "Title": "... (KB5034441)", "Description": "...", "Type": "utSoftware",
 *    "IsHidden": false, "IsInstalled": true, "IsDownloaded": true, "MinDownloadSize": 0,
 *    "MaxDownloadSize": 1048576, "MsrcSeverity": "Important", "DownloadPriority": "dpNormal",
 *    "DeploymentAction": "Installation"}
 * Search evaluates its criteria over these objects as the agent does: "or" joins groups of
 * "and"-joined terms "Name = value" or "Name != value" (value a number or a quoted string, 1/0
 * for booleans), and a group that names no DeploymentAction implies DeploymentAction='Installation'.
 * A property the update does not have matches no term.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Interop.WUApiLib
{
    public class UpdateSessionClass : UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }
    }

    internal class UpdateSearcher : IUpdateSearcher
    {
        private static readonly Regex Term = new Regex(@"^\s*\(*\s*(\w+)\s*(!=|=)\s*('([^']*)'|[^\s)]+)\s*\)*\s*$");

        public bool Online { get; set; } = true;

        public ISearchResult Search(string criteria)
        {
            var updates = JArray.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("WUA_UPDATES_FILE")));
            var groups = Regex.Split(criteria, @"\s+or\s+", RegexOptions.IgnoreCase)
                .Select(group => Regex.Split(group, @"\s+and\s+", RegexOptions.IgnoreCase).Select(ParseTerm).ToList())
                .ToList();
            foreach (var group in groups.Where(group => !group.Any(term => term.Name.Equals("DeploymentAction", StringComparison.OrdinalIgnoreCase))))
            {
                group.Add(("DeploymentAction", true, "Installation"));
            }
            var found = updates.OfType<JObject>().Where(update => groups.Any(group => group.All(term => Matches(update, term))));
            return new SearchResult(new Updates(found.Select(update => (IUpdate)new Update(update)).ToList()));
        }

        private static (string Name, bool Equal, string Value) ParseTerm(string text)
        {
            var match = Term.Match(text);
            if (!match.Success)
            {
                throw new ArgumentException("Invalid search criterion: " + text);
            }
            return (match.Groups[1].Value, match.Groups[2].Value == "=", match.Groups[4].Success ? match.Groups[4].Value : match.Groups[3].Value);
        }

        private static bool Matches(JObject update, (string Name, bool Equal, string Value) term)
        {
            var token = update.GetValue(term.Name, StringComparison.OrdinalIgnoreCase);
            if (token == null)
            {
                return false;
            }
            var value = token.Type == JTokenType.Boolean ? ((bool)token ? "1" : "0") : token.ToString();
            return string.Equals(value, term.Value, StringComparison.OrdinalIgnoreCase) == term.Equal;
        }
    }

    internal class SearchResult : ISearchResult
    {
        public SearchResult(UpdateCollection updates)
        {
            Updates = updates;
        }

        public UpdateCollection Updates { get; }
    }

    internal class Updates : UpdateCollection
    {
        private readonly List<IUpdate> _updates;

        public Updates(List<IUpdate> updates)
        {
            _updates = updates;
        }

        public int Count => _updates.Count;

        public IEnumerator GetEnumerator() => _updates.GetEnumerator();
    }

    /// <summary>
    /// One update of the file; each property is read when asked for, as the agent's are.
    /// </summary>
    internal class Update : IUpdate, IUpdateIdentity
    {
        private readonly JObject _update;

        public Update(JObject update)
        {
            _update = update;
        }

        public string Title => Read<string>("Title");
        public string Description => Read<string>("Description");
        public IUpdateIdentity Identity => this;
        public string UpdateID => Read<string>("UpdateID");
        public bool IsDownloaded => Read<bool>("IsDownloaded");
        public bool IsInstalled => Read<bool>("IsInstalled");
        public decimal MaxDownloadSize => Read<decimal>("MaxDownloadSize");
        public decimal MinDownloadSize => Read<decimal>("MinDownloadSize");
        public string MsrcSeverity => Read<string>("MsrcSeverity");
        public UpdateType Type => Read<UpdateType>("Type");
        public DownloadPriority DownloadPriority => Read<DownloadPriority>("DownloadPriority");

        private T Read<T>(string name)
        {
            var token = _update.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? default(T) : token.ToObject<T>();
        }
    }
}
