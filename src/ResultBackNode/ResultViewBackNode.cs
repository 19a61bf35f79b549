/*
 * Defines the file and folder back nodes of the results view and their shared base, each
 * translating between a TOC tree node and its saved project-data object. Reading
 * BackNodeProjectData builds or updates that object from the current TOC node, child count and
 * node type. Writing it stores the object, creates a fresh TOC node from it through NewTocNode and
 * copies the common fields back. The file node adds its path and a serialized form of the
 * TsFileProperties, converting the enum and item-set keys to int and string forms and back. When
 * restored, the folder node asks the root node to create one child per saved subnode.
 */
using System.Collections.Generic;
using LANNOLOR.Amelia.Infrastructure.Interface.Interface;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ResultViewCommon;
using LANNOLOR.Amelia.ResultViewModule.ResultBackNode;
using LANNOLOR.Amelia.SharedComponents.BackNode;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;

namespace LANNOLOR.Amelia.ResultView.ResultBackNode
{
    /// <summary>
    /// Base for non-list result nodes; subclasses supply the default data object and the kind of
    /// TOC node to create.
    /// </summary>
    public abstract class ResultViewBackNodeBase : BackNodeBase, IResultBackNode
    {
        public virtual TsTocBaseNode TocNode { get; set; }

        protected abstract void InitDefaultProjectData();
        protected abstract void NewTocNode();

        public ResultViewBackNodeBase(IBackNode parentNode)
            : base(parentNode)
        {
        }
        public virtual ResultViewNodeTypeEnum NodeType { get; private set; }
        public override IProjectData BackNodeProjectData
        {
            get
            {
                // Data is created lazily on first read, so a node built without saved data still
                // yields a default object.
                if (NodeProjectData == null)
                {
                    InitDefaultProjectData();
                }

                IProjectResultTsData resultProjectData = NodeProjectData as IProjectResultTsData;

                // Without a TOC node, the data keeps the Id, Title, Name and Valid values it
                // already had.
                if (TocNode != null)
                {
                    resultProjectData.Id = TocNode.Id;
                    resultProjectData.Title = TocNode.Title;
                    resultProjectData.Name = TocNode.Name;
                    resultProjectData.Valid = TocNode.Valid;                    
                }

                IHybirdProjectData hybirdProjectData = NodeProjectData as IHybirdProjectData;
                if (hybirdProjectData != null)
                {
                    // Only list data records the child count; Type is written for any hybrid data.
                    if (hybirdProjectData.IsList)
                    {
                        hybirdProjectData.SubnodeCount = Children.Count;
                    }
                    hybirdProjectData.Type = (int) NodeType;
                }

                return resultProjectData;
            }
            set
            {
                // Stored before NewTocNode runs, because subclass NewTocNode reads NodeProjectData
                // to build the node, such as the file path or folder name.
                NodeProjectData = value;

                var resultProjectData = NodeProjectData as IProjectResultTsData;

                if (resultProjectData != null)
                {
                    // Each set replaces the TOC node with a new one rather than updating the old
                    // one.
                    NewTocNode();

                    TocNode.Id = resultProjectData.Id;
                    TocNode.Title = resultProjectData.Title;
                    TocNode.Name = resultProjectData.Name;
                    TocNode.Valid = resultProjectData.Valid;
                }
            }
        }
    }

    public class ResultViewFileBackNode : ResultViewBackNodeBase
    {
        public ResultViewFileBackNode(IBackNode parentNode)
            : base(parentNode)
        {
        }
        /// <summary>
        /// Default data for a file: File type, not a list, no subnodes.
        /// </summary>
        protected override void InitDefaultProjectData()
        {
            NodeProjectData = new ProjectResultFileData()
                                   {
                                       Type = (int) ResultViewNodeTypeEnum.File,
                                       IsList = false,
                                       SubnodeCount = 0
                                   };
        }
        protected override void NewTocNode()
        {
            ProjectResultFileData projectFileData = NodeProjectData as ProjectResultFileData;
            if (projectFileData != null)
            {
                // The node gets the saved path; its properties are filled in afterwards by the
                // BackNodeProjectData setter.
                TocNode = new TsFileNode(projectFileData.FilePath, null);
            }
        }
        public override ResultViewNodeTypeEnum NodeType
        {
            get { return ResultViewNodeTypeEnum.File; }
        }

        /// <summary>
        /// Copies TS file properties into the saved form; the TsType enum is stored as int, and
        /// each TsItemSet key is stored as its Save2String text. No properties are saved as null.
        /// </summary>
        private ProjectResultTsFileProperties _SerializeFileProps(LANNOLOR.ResultPresenter.ResultDataService.Interface.TsFileProperties tsFileProps)
        {
            // A null input yields null, so a file node without properties saves FileProperties as
            // null.
            if (tsFileProps == null)
                return null;
            ProjectResultTsFileProperties fileProperties = new ProjectResultTsFileProperties()
                                                               {
                                                                   BeginDate = tsFileProps.BeginDate,
                                                                   EndDate = tsFileProps.EndDate,
                                                                   FirstTimeStep = tsFileProps.FirstTimeStep,
                                                                   HintSelectionID = tsFileProps.HintSelectionID,
                                                                   LastTimeStep = tsFileProps.LastTimeStep,
                                                                   SourceId = tsFileProps.SourceId,
                                                                   TimeStep = tsFileProps.TimeStep,
                                                                   TsType = (int) tsFileProps.TsType,
                                                                   UseFullTime = tsFileProps.UseFullTime,
                                                                   FilePath = tsFileProps.FilePath
                                                               };
            foreach (KeyValuePair<LANNOLOR.ResultPresenter.ResultDataService.Interface.TsItemSet, bool> pair in tsFileProps.DataTypesContained)
            {
                // Keys are stored as text, so Save2String must give distinct text for distinct
                // item sets; Dictionary.Add throws on a repeated key.
                fileProperties.DataTypesContained.Add(pair.Key.Save2String(), pair.Value);
            }

            return fileProperties;
        }

        /// <summary>
        /// Reverses _SerializeFileProps: the int TsType is cast back to TsFileType and each text
        /// key is parsed with TsItemSet.ParseFromString; null gives null.
        /// </summary>
        private LANNOLOR.ResultPresenter.ResultDataService.Interface.TsFileProperties _DeSerializeFileProps(ProjectResultTsFileProperties fileProperties)
        {
            if (fileProperties != null)
            {
                LANNOLOR.ResultPresenter.ResultDataService.Interface.TsFileProperties tsFileProps =
                    new LANNOLOR.ResultPresenter.ResultDataService.Interface.TsFileProperties()
                        {
                            BeginDate = fileProperties.BeginDate,
                            EndDate = fileProperties.EndDate,
                            FilePath = fileProperties.FilePath,
                            FirstTimeStep = fileProperties.FirstTimeStep,
                            HintSelectionID = fileProperties.HintSelectionID,
                            LastTimeStep = fileProperties.LastTimeStep,
                            SourceId = fileProperties.SourceId,
                            TimeStep = fileProperties.TimeStep,
                            TsType = (LANNOLOR.ResultPresenter.ResultDataService.Interface.TsFileType) fileProperties.TsType,
                            UseFullTime = fileProperties.UseFullTime
                        };
                foreach (KeyValuePair<string, bool> pair in fileProperties.DataTypesContained)
                {
                    tsFileProps.DataTypesContained.Add(LANNOLOR.ResultPresenter.ResultDataService.Interface.TsItemSet.ParseFromString(pair.Key), pair.Value);
                }
                return tsFileProps;
            }

            return null;
        }

        public override IProjectData BackNodeProjectData
        {
            get
            {
                // The base getter fills Id, Title, Name, Valid and Type first; the file-specific
                // fields are then added from the TOC node.
                NodeProjectData = base.BackNodeProjectData;

                ProjectResultFileData projectFileData = NodeProjectData as ProjectResultFileData;
                if (projectFileData != null)
                {
                    // Relies on TocNode being a TsFileNode, which is what NewTocNode creates for
                    // this class.
                    projectFileData.FilePath = (TocNode as TsFileNode).FilePath;
                    projectFileData.FileProperties = _SerializeFileProps((TocNode as TsFileNode).FileProperties);
                }

                return NodeProjectData;
            }
            set
            {
                // The base setter creates the TsFileNode from FilePath; the lines below set the
                // path again and attach the deserialized properties.
                base.BackNodeProjectData = value;

                ProjectResultFileData projectFileData = NodeProjectData as ProjectResultFileData;
                if (projectFileData != null)
                {
                    (TocNode as TsFileNode).FilePath = projectFileData.FilePath;
                    (TocNode as TsFileNode).FileProperties = _DeSerializeFileProps(projectFileData.FileProperties);
                }

            }
        }
    }
    public class ResultViewFolderBackNode : ResultViewListBackNodeBase<IResultBackNode>
    {
        public ResultViewFolderBackNode(IBackNode parentNode)
            : base(parentNode)
        {            
        }
        public override ResultViewNodeTypeEnum NodeType
        {
            get { return ResultViewNodeTypeEnum.Folder; }
        }


        /// <summary>
        /// Folder TOC nodes are named from the saved Name field.
        /// </summary>
        protected override void NewTocNode()
        {
            ProjectResultFolderData projectFolderData = NodeProjectData as ProjectResultFolderData;
            if (projectFolderData != null)
            {
                TocNode = new TsFolderNode(projectFolderData.Name);
            }
        }

        /// <summary>
        /// Default data for a folder: Folder type and a list; SubnodeCount is filled from Children
        /// when the data is read.
        /// </summary>
        protected override void InitDefaultProjectData()
        {
            NodeProjectData = new ProjectResultFolderData()
                                   {
                                       Type = (int) ResultViewNodeTypeEnum.Folder,
                                       IsList = true,
                                   };
        }
        public override IProjectData BackNodeProjectData
        {
            get
            {
                return base.BackNodeProjectData;

            }
            set
            {
                // Runs the list base setter first, so the TOC node exists before children are
                // added.
                base.BackNodeProjectData = value;

                IHybirdProjectData hybirdProjectData = NodeProjectData as IHybirdProjectData;
                if (hybirdProjectData.SubnodeCount > 0)
                {
                    // Child creation goes through the root node, which holds the section-name
                    // dictionary loaded by SetNodesData.
                    ResultRootNode rootNode = RootBackNode as ResultRootNode;

                    for (int i = 0; i < hybirdProjectData.SubnodeCount; i++)
                    {
                        // A folder whose NodeSectionName is "F" with 2 subnodes looks up "F_1" and
                        // "F_2" in the root's dictionary, adding the children in index order.
                        var keyStr = string.Format("{0}_{1}", NodeSectionName, i+1);
                        Children.Add(rootNode.NewResultSubBackNode(this, keyStr));
                    }
                }
            }
        }
    }
}
