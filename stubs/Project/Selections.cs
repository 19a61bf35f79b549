// Stand-in for the MapView and DataModule services of the Amelia shell (map selection by table, saved selections
// of the model data) with small host-side implementations. Saved selections are read from a text file, one line
// per selection and table: selectionId<TAB>tableName<TAB>id1,id2,...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
    public interface IMapViewAccessor
    {
        void ClearSelection(string tableName);
        void SetSelectionMuids(string tableName, IEnumerable<string> muids);
        IList<string> GetSelectedMuids(string tableName);
    }

    // The map's selection per table; what it selects is written to the logger.
    public class MapViewAccessor : IMapViewAccessor
    {
        readonly Dictionary<string, List<string>> _selected = new Dictionary<string, List<string>>();
        readonly Action<string> _log;

        public MapViewAccessor(Action<string> log) { _log = log; }

        // A null table clears every table.
        public void ClearSelection(string tableName)
        {
            if (tableName == null) _selected.Clear(); else _selected.Remove(tableName);
            _log?.Invoke("Map selection cleared: " + (tableName ?? "all tables"));
        }

        public void SetSelectionMuids(string tableName, IEnumerable<string> muids)
        {
            _selected[tableName] = muids.ToList();
            if (_selected[tableName].Count > 0) _log?.Invoke("Map selection " + tableName + ": " + string.Join(", ", _selected[tableName]));
        }

        public IList<string> GetSelectedMuids(string tableName)
        {
            List<string> ids;
            return _selected.TryGetValue(tableName, out ids) ? new List<string>(ids) : new List<string>();
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    public interface IDataTableContainer
    {
        object this[string tableName] { get; }
        object DataSource { get; }
    }

    public interface IMSSelectionTable
    {
        IEnumerable<string> GetSelectionList();
        IList<string> GetSelectionForTable(string id, string tableName);
    }

    // Saved selections: selection id -> table -> element ids.
    public class SelectionTable : IMSSelectionTable
    {
        internal readonly Dictionary<string, Dictionary<string, List<string>>> Selections = new Dictionary<string, Dictionary<string, List<string>>>();

        public IEnumerable<string> GetSelectionList() { return Selections.Keys.ToList(); }

        public IList<string> GetSelectionForTable(string id, string tableName)
        {
            Dictionary<string, List<string>> tables;
            List<string> ids;
            return Selections.TryGetValue(id, out tables) && tables.TryGetValue(tableName, out ids) ? new List<string>(ids) : new List<string>();
        }
    }

    // The model data: DataSource is the path of the opened selections file; "m_Selection" is its selection table.
    public class DataTableContainer : IDataTableContainer
    {
        readonly SelectionTable _selection = new SelectionTable();

        public object DataSource { get; private set; }

        public object this[string tableName] { get { return tableName == "m_Selection" ? _selection : null; } }

        public void Load(string path)
        {
            _selection.Selections.Clear();
            foreach (var line in File.ReadAllLines(path))
            {
                var f = line.Split('\t');
                if (f.Length < 2 || f[0].Trim() == "") continue;
                Dictionary<string, List<string>> tables;
                if (!_selection.Selections.TryGetValue(f[0], out tables)) _selection.Selections[f[0]] = tables = new Dictionary<string, List<string>>();
                List<string> ids;
                if (!tables.TryGetValue(f[1], out ids)) tables[f[1]] = ids = new List<string>();
                if (f.Length > 2) ids.AddRange(f[2].Split(',').Select(s => s.Trim()).Where(s => s != ""));
            }
            DataSource = path;
        }
    }
}
