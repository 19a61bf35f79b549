// Stand-in for the ResultPresenter result-data interface library: result file properties, item sets,
// time-series ids, the result dataset interface and map layer descriptions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.Mike1D.Generic;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.Services;
using LANNOLOR.Services.TimeSeries;

namespace LANNOLOR.ResultPresenter.ResultDataService.Interface
{
    public enum NetElementType { Node, Link, Catchment, Pump, Weir, Valve, Orifice }

    public enum LayerDataMode { StaticData, DynamicData }

    public enum TsFileType { Unknown, TextResult }

    [Serializable]
    public class TsItemSet
    {
        public TsItemSet(string item, NetElementType netType) { Item = item; NetType = netType; }
        public string Item { get; }
        public NetElementType NetType { get; }

        public string Save2String() => Item + "|" + NetType;

        public static TsItemSet ParseFromString(string s)
        {
            int i = s.LastIndexOf('|');
            return new TsItemSet(s.Substring(0, i), (NetElementType)Enum.Parse(typeof(NetElementType), s.Substring(i + 1)));
        }

        public override bool Equals(object obj) => obj is TsItemSet o && o.Item == Item && o.NetType == NetType;
        public override int GetHashCode() => (Item ?? "").GetHashCode() * 31 + (int)NetType;
        public override string ToString() => Item + " (" + NetType + ")";
    }

    [Serializable]
    public class TsFileProperties
    {
        public string FilePath { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public int FirstTimeStep { get; set; }
        public int LastTimeStep { get; set; }
        public int TimeStep { get; set; }
        public string HintSelectionID { get; set; }
        public string SourceId { get; set; }
        public TsFileType TsType { get; set; }
        public bool UseFullTime { get; set; }
        public IDictionary<TsItemSet, bool> DataTypesContained { get; private set; } = new Dictionary<TsItemSet, bool>();

        public TsFileProperties GetClone()
        {
            var c = (TsFileProperties)MemberwiseClone();
            c.DataTypesContained = new Dictionary<TsItemSet, bool>(DataTypesContained);
            return c;
        }
    }

    public class ResultMapLayer
    {
        public TsFileProperties File { get; set; }
        public TsItemSet Type { get; set; }
        public LayerDataMode Mode { get; set; }
        public string SourceId { get; set; }
    }

    // Unit of an item as the plot shows it: the display unit code and its abbreviation.
    public class EumQuantity
    {
        public int UnitInt { get; set; }
        public string UnitDescription => EUMWrapper.UnitAbbreviation(UnitInt);
    }

    public class ItemQuantity
    {
        public EumQuantity EumQuantity { get; set; }
    }

    // An item declared in a result file.
    public class TsItemType
    {
        public TsItemSet ItemSet { get; set; }
        public string Description { get; set; }
        public int StoredUnit { get; set; }
        public int DisplayUnit { get; set; }
        public TimeSeriesDataType DataType { get; set; }
        public ItemQuantity Q => new ItemQuantity { EumQuantity = new EumQuantity { UnitInt = DisplayUnit } };
    }

    public class TsElementRef
    {
        public string Id { get; set; }
        public double Chainage { get; set; }
    }

    // One series: file, item set, element and chainage (NaN for a node).
    // Full id = "filePath|item|NetType|elementId|chainage|targetUnit"; the repository id is its middle
    // four fields. Fields are counted from the end, so '|' or spaces in a path do no harm.
    public class TsDataId
    {
        public const string ServiceKey = "ResultDataService.TsContainerService";

        public TsDataId(string filePath, TsItemSet itemSet, string elementId, double chainage)
        {
            FilePath = filePath; ItemSet = itemSet; ElementId = elementId; Chainage = chainage;
        }

        public string FilePath { get; }
        public TsItemSet ItemSet { get; }
        public string ElementId { get; }
        public double Chainage { get; }
        public string DsId => FilePath;
        public TsElementRef EId => new TsElementRef { Id = ElementId, Chainage = Chainage };

        public TsItemType TsItemType
        {
            get
            {
                var svc = ServiceLocator.Get<IDiscreteService<IResultDataset, string>>(ServiceKey) ?? new TsContainerService();
                return svc.Get(FilePath).GetItemType(ItemSet);
            }
        }

        public string ToRepositoryId() => string.Join("|", ItemSet.Item, ItemSet.NetType, ElementId, Chainage.ToString("R", CultureInfo.InvariantCulture));
        public string ToFullId() => FilePath + "|" + ToRepositoryId() + "|" + TsItemType.DisplayUnit;
        public string ToFeatureId() => ElementId;
        public string ToTsName() => ItemSet.Item + " " + ElementId + (double.IsNaN(Chainage) ? "" : " " + Chainage.ToString("g4", CultureInfo.CurrentCulture));
        public override string ToString() => ToTsName();

        static string[] Split(string fullId)
        {
            var p = fullId.Split('|');
            if (p.Length < 6) throw new FormatException("Not a time-series id: " + fullId);
            return p;
        }

        public static string GetFilePath(string fullId) { var p = Split(fullId); return string.Join("|", p, 0, p.Length - 5); }
        public static string GetRepositoryId(string fullId) { var p = Split(fullId); return string.Join("|", p, p.Length - 5, 4); }
        public static int GetTargetUnit(string fullId) { var p = Split(fullId); return int.Parse(p[p.Length - 1], CultureInfo.InvariantCulture); }
        public static bool IdBelongFile(string id, string filePath) => string.Equals(GetFilePath(id), filePath, StringComparison.OrdinalIgnoreCase);

        // Repository id "item|NetType|elementId|chainage" → (item set, element, chainage).
        public static (TsItemSet ItemSet, string ElementId, double Chainage) ParseRepositoryId(string repoId)
        {
            var p = repoId.Split('|');
            int n = p.Length;
            var item = string.Join("|", p, 0, n - 3);
            return (new TsItemSet(item, (NetElementType)Enum.Parse(typeof(NetElementType), p[n - 3])), p[n - 2], double.Parse(p[n - 1], CultureInfo.InvariantCulture));
        }

        public static TsDataId Parse(string fullId)
        {
            var r = ParseRepositoryId(GetRepositoryId(fullId));
            return new TsDataId(GetFilePath(fullId), r.ItemSet, r.ElementId, r.Chainage);
        }
    }

    public interface IResultDataset
    {
        IDiscreteService<TimeSeries<string, double>, string> TsDataService { get; }
        object GetAttribute(string featureId, string attributeName);
        double GetDeleteValue();
        string DataSource { get; }
        IEnumerable<DateTime> GetDateTimes(bool fullTime);
        TsFileProperties CreateFileProperties();
        IList<TsItemSet> ItemSets { get; }
        TsItemType GetItemType(TsItemSet itemSet);
        IList<string> GetElementIds(NetElementType type);
        IList<double> GetChainages(string elementId);
        PointF GetNodeLocation(string nodeId);
        string[] GetLinkNodes(string linkId);
        IList<DateTime> DateTimes { get; }
        double GetValue(TsItemSet itemSet, string elementId, double chainage, int step);
    }
}
