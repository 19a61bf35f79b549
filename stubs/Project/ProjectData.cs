// Stand-in for the Amelia project-node data library (ProjectNodeData.Interface and .ResultViewCommon):
// the [Serializable] data a back node saves into the project file, and the reader/model enums.
using System;
using System.Collections.Generic;
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Amelia.ProjectNodeData.Interface
{
    public interface IProjectData { }

    public interface IHybirdProjectData : IProjectData
    {
        bool IsList { get; set; }
        int SubnodeCount { get; set; }
        int Type { get; set; }
    }

    public interface IProjectResultTsData : IProjectData
    {
        string Id { get; set; }
        string Title { get; set; }
        string Name { get; set; }
        bool Valid { get; set; }
    }

    public enum ProjectFileReaderEnum { ProjectResult, ResultViewPlguin = ProjectResult }

    public enum ModuleRootNodeModelType { ResultPlugin }
}

namespace LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon
{
    public enum ResultViewNodeTypeEnum { None, File, Folder, TocRoot }

    [Serializable]
    public abstract class ProjectResultNodeData : IHybirdProjectData, IProjectResultTsData
    {
        public bool IsList { get; set; }
        public int SubnodeCount { get; set; }
        public int Type { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public bool Valid { get; set; }
    }

    [Serializable]
    public class ProjectResultRootData : ProjectResultNodeData { }

    [Serializable]
    public class ProjectResultFolderData : ProjectResultNodeData { }

    [Serializable]
    public class ProjectResultFileData : ProjectResultNodeData
    {
        public string FilePath { get; set; }
        public ProjectResultTsFileProperties FileProperties { get; set; }
    }

    // Saved form of a result file's properties; DataTypesContained keys are item sets as text.
    [Serializable]
    public class ProjectResultTsFileProperties
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public int FirstTimeStep { get; set; }
        public int LastTimeStep { get; set; }
        public int TimeStep { get; set; }
        public string HintSelectionID { get; set; }
        public string SourceId { get; set; }
        public bool UseFullTime { get; set; }
        public string FilePath { get; set; }
        public int TsType { get; set; }
        public IDictionary<string, bool> DataTypesContained { get; } = new Dictionary<string, bool>();
    }
}
