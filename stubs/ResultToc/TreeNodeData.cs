// Stand-in for the ResultPresenter result-TOC tree data: folders and result files of the result tree.
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;

namespace LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData
{
    [Serializable]
    public class TsTocBaseNode
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string Name { get; set; }
        public bool Valid { get; set; } = true;
        public IList<TsTocBaseNode> Childs { get; } = new List<TsTocBaseNode>();
        public void Add(TsTocBaseNode node) { Childs.Add(node); }
        internal IEnumerable<TsTocBaseNode> Descendants() => Childs.SelectMany(c => new[] { c }.Concat(c.Descendants()));
    }

    [Serializable]
    public class TsTocRootNode : TsTocBaseNode
    {
        public TsTocRootNode() { Name = Title = "Results"; }
        public IEnumerable<TsFileNode> GetAllTsFileNodes() => Descendants().OfType<TsFileNode>();
    }

    [Serializable]
    public class TsFolderNode : TsTocBaseNode
    {
        public TsFolderNode(string name) { Name = Title = name; }
    }

    [Serializable]
    public class TsFileNode : TsTocBaseNode
    {
        string _path;
        public TsFileNode(string filePath, TsFileProperties fileProperties) { FilePath = filePath; FileProperties = fileProperties; }
        public string FilePath { get { return _path; } set { _path = Title = value; Name = System.IO.Path.GetFileName(value); } }
        public TsFileProperties FileProperties { get; set; }
    }
}
