// Stand-in for the ResultPresenter result-data service: the proprietary result-file reader is
// replaced by a reader of a plain-text result format; TsContainerService serves the datasets by path.
//
// Stand-in result format (UTF-8 text, one statement per line; blank lines and lines starting with
// '#' are ignored; fields are separated by blanks, a field holding blanks is written in "double
// quotes"; numbers use '.' as decimal point; ids and item names may not contain '|'):
//   TITLE <free text to end of line>
//   START <start date/time, e.g. 2024-05-01 06:00:00>
//   TIMESTEP <seconds between steps>
//   STEPS <number of time steps>
//   DELETE <delete value: marks a missing value in the data; default -1E-35>
//   NODE <id> <x> <y>
//   LINK <id> <from node> <to node> <chainage> [<chainage> ...]        (points along the link)
//   ITEM <name> Node|Link <stored unit> <display unit> <description> [<value type>]
//        units are EUMWrapper codes (1000 m, 2000 m^3/s, 2001 l/s, ...); value type is one of
//        Instantaneous (default), Accumulated, StepAccumulated, MeanStepBackward, MeanStepForward
//   VALUES <item> <node id> <v1> ... <vSTEPS>                           (Node items)
//   VALUES <item> <link id> <chainage> <v1> ... <vSTEPS>                (Link items, one line per chainage point)
// Values are in the stored unit. Nodes, links and items are declared before the VALUES lines that use
// them. A value line left out reads as the delete value.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using LANNOLOR.Services.TimeSeries;

namespace LANNOLOR.ResultPresenter.ResultDataService
{
    public class TextResultDataset : IResultDataset, IDiscreteService<TimeSeries<string, double>, string>
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly Dictionary<string, PointF> _nodes = new Dictionary<string, PointF>();
        readonly Dictionary<string, (string From, string To, List<double> Chainages)> _links = new Dictionary<string, (string, string, List<double>)>();
        readonly Dictionary<TsItemSet, TsItemType> _items = new Dictionary<TsItemSet, TsItemType>();
        readonly Dictionary<(TsItemSet, string, int), double[]> _values = new Dictionary<(TsItemSet, string, int), double[]>();
        double _delete = -1e-35;
        int _timeStep, _steps = -1;
        DateTime _start;

        public string DataSource { get; private set; }
        public string Title { get; private set; }
        public IList<DateTime> DateTimes { get; private set; }
        public IList<TsItemSet> ItemSets => _items.Keys.ToList();
        public IDiscreteService<TimeSeries<string, double>, string> TsDataService => this;

        public static TextResultDataset Read(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Result file not found: " + path, path);
            var ds = new TextResultDataset { DataSource = path };
            var lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                try { ds.ParseLine(lines[i]); }
                catch (Exception e) { throw new FormatException(string.Format("{0}({1}): {2}", path, i + 1, e.Message), e); }
            }
            if (ds._steps < 0) throw new FormatException(path + ": STEPS is missing");
            ds.DateTimes = Enumerable.Range(0, ds._steps).Select(k => ds._start.AddSeconds((double)k * ds._timeStep)).ToList();
            return ds;
        }

        void ParseLine(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] == '#') return;
            var f = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            string rest = line.Substring(f[0].Length).Trim();
            if (f.Skip(1).Any(s => s.Contains("|"))) throw new FormatException("'|' is not allowed");
            switch (f[0].ToUpperInvariant())
            {
                case "TITLE": Title = rest; break;
                case "START": _start = DateTime.Parse(rest, Inv); break;
                case "TIMESTEP": _timeStep = int.Parse(f[1], Inv); break;
                case "STEPS": _steps = int.Parse(f[1], Inv); break;
                case "DELETE": _delete = D(f[1]); break;
                case "NODE": _nodes.Add(f[1], new PointF((float)D(f[2]), (float)D(f[3]))); break;
                case "LINK":
                    if (!_nodes.ContainsKey(f[2]) || !_nodes.ContainsKey(f[3])) throw new FormatException("unknown node of link " + f[1]);
                    if (f.Count < 5) throw new FormatException("link " + f[1] + " has no chainage");
                    _links.Add(f[1], (f[2], f[3], f.Skip(4).Select(D).ToList()));
                    break;
                case "ITEM":
                    var set = new TsItemSet(f[1], (NetElementType)Enum.Parse(typeof(NetElementType), f[2], true));
                    if (set.NetType != NetElementType.Node && set.NetType != NetElementType.Link) throw new FormatException("items are on Node or Link");
                    var type = new TsItemType
                    {
                        ItemSet = set, StoredUnit = int.Parse(f[3], Inv), DisplayUnit = int.Parse(f[4], Inv), Description = f[5],
                        DataType = f.Count > 6 ? (TimeSeriesDataType)Enum.Parse(typeof(TimeSeriesDataType), f[6], true) : TimeSeriesDataType.Instantaneous
                    };
                    if (!EUMWrapper.IsKnownUnit(type.StoredUnit) || !EUMWrapper.IsKnownUnit(type.DisplayUnit)) throw new FormatException("unknown unit code");
                    _items.Add(set, type);
                    break;
                case "VALUES":
                    if (_steps < 0) throw new FormatException("STEPS must come before VALUES");
                    var item = _items.Values.FirstOrDefault(t => t.ItemSet.Item == f[1]) ?? throw new FormatException("undeclared item " + f[1]);
                    int row = 0, first = 3;
                    if (item.ItemSet.NetType == NetElementType.Link)
                    {
                        row = GetChainages(f[2]).IndexOf(D(f[3]));
                        if (row < 0) throw new FormatException("no chainage " + f[3] + " on link " + f[2]);
                        first = 4;
                    }
                    else GetNodeLocation(f[2]);
                    if (f.Count - first != _steps) throw new FormatException(string.Format("{0} values, expected {1}", f.Count - first, _steps));
                    _values[(item.ItemSet, f[2], row)] = f.Skip(first).Select(D).ToArray();
                    break;
                default: throw new FormatException("unknown statement " + f[0]);
            }
        }

        static double D(string s) => double.Parse(s, NumberStyles.Float, Inv);

        public double GetDeleteValue() => _delete;
        public IEnumerable<DateTime> GetDateTimes(bool fullTime) => DateTimes;

        public TsItemType GetItemType(TsItemSet itemSet) =>
            _items.TryGetValue(itemSet, out var t) ? t : throw new KeyNotFoundException("No item " + itemSet + " in " + DataSource);

        public IList<string> GetElementIds(NetElementType type) =>
            type == NetElementType.Node ? _nodes.Keys.ToList() : type == NetElementType.Link ? _links.Keys.ToList() : new List<string>();

        public IList<double> GetChainages(string elementId) =>
            _links.TryGetValue(elementId, out var l) ? l.Chainages : _nodes.ContainsKey(elementId) ? new List<double>() : throw new KeyNotFoundException("No element " + elementId);

        public PointF GetNodeLocation(string nodeId) =>
            _nodes.TryGetValue(nodeId, out var p) ? p : throw new KeyNotFoundException("No node " + nodeId);

        public string[] GetLinkNodes(string linkId) =>
            _links.TryGetValue(linkId, out var l) ? new[] { l.From, l.To } : throw new KeyNotFoundException("No link " + linkId);

        public object GetAttribute(string featureId, string attributeName)
        {
            if (_links.TryGetValue(featureId, out var l))
                switch (attributeName) { case "Name": return featureId; case "FromNodeID": return l.From; case "ToNodeID": return l.To; }
            else if (_nodes.TryGetValue(featureId, out var p))
                switch (attributeName) { case "Name": return featureId; case "X": return (double)p.X; case "Y": return (double)p.Y; }
            return null;
        }

        double[] Row(TsItemSet itemSet, string elementId, double chainage)
        {
            GetItemType(itemSet);
            int row = itemSet.NetType == NetElementType.Link ? GetChainages(elementId).IndexOf(chainage) : 0;
            if (row < 0 || (itemSet.NetType == NetElementType.Node ? !_nodes.ContainsKey(elementId) : !_links.ContainsKey(elementId)))
                throw new KeyNotFoundException(string.Format("No {0} at {1} {2} in {3}", itemSet, elementId, chainage, DataSource));
            return _values.TryGetValue((itemSet, elementId, row), out var v) ? v : Enumerable.Repeat(_delete, DateTimes.Count).ToArray();
        }

        public double GetValue(TsItemSet itemSet, string elementId, double chainage, int step) => Row(itemSet, elementId, chainage)[step];

        // Repository id "item|NetType|elementId|chainage" → the series in the stored unit.
        public TimeSeries<string, double> Get(string repositoryId)
        {
            var r = TsDataId.ParseRepositoryId(repositoryId);
            return new TimeSeries<string, double>
            {
                Id = repositoryId,
                Unit = GetItemType(r.ItemSet).StoredUnit.ToString(Inv),
                DataType = GetItemType(r.ItemSet).DataType,
                Data = new TimeValues<double> { DateTimes = DateTimes, Values = Row(r.ItemSet, r.ElementId, r.Chainage) }
            };
        }

        public TsFileProperties CreateFileProperties()
        {
            var p = new TsFileProperties
            {
                FilePath = DataSource, BeginDate = DateTimes.FirstOrDefault(), EndDate = DateTimes.LastOrDefault(),
                FirstTimeStep = 0, LastTimeStep = DateTimes.Count - 1, TimeStep = _timeStep,
                SourceId = Guid.NewGuid().ToString(), TsType = TsFileType.TextResult, UseFullTime = true
            };
            foreach (var s in _items.Keys) p.DataTypesContained.Add(s, true);
            return p;
        }
    }

    public class TsContainerService : IDiscreteService<IResultDataset, string>
    {
        readonly Dictionary<string, IResultDataset> _cache = new Dictionary<string, IResultDataset>(StringComparer.OrdinalIgnoreCase);

        public IResultDataset Get(string path)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue(path, out var ds)) _cache[path] = ds = TextResultDataset.Read(path);
                return ds;
            }
        }

        public void Reload(string path) { lock (_cache) _cache.Remove(path); }
    }

    public static class ProviderMikeHelper
    {
        // The ids among plottedIds whose item set is one of itemSets.
        public static IList<string> GetMatched(IEnumerable<TsItemSet> itemSets, List<string> plottedIds)
        {
            var sets = new HashSet<TsItemSet>(itemSets);
            return plottedIds.Where(id => sets.Contains(TsDataId.Parse(id).ItemSet)).ToList();
        }
    }
}
