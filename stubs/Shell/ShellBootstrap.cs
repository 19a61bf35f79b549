// Example host: the part of the Amelia shell that loads the ResultView module. It builds the root
// WorkItem with the shell's workspaces, UI site and services, loads the module, and plays the
// shell's and the other modules' part in the events the module listens to. Tests reuse it to
// build the same root WorkItem without showing the form.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ResultView;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.SharedComponents.BackNode;
using LANNOLOR.Amelia.SimulationModule.Interface.EventArgs;
using LANNOLOR.Amelia.SysCommonModule.Interface.Services;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.WinForms;

namespace AmeliaShell
{
    public class ShellBootstrap
    {
        private const string ShellLayoutSection = "Shell";
        public WorkItem RootWorkItem { get; } = new WorkItem();
        public TabWorkspace LeftWorkspace { get; } = new TabWorkspace { Dock = DockStyle.Fill };
        public TabWorkspace MdiWorkspace { get; } = new TabWorkspace { Dock = DockStyle.Fill };
        public FlowLayoutPanel AnimationPage { get; } = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        public TextBox LogBox { get; } = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        public ProjectStatusManager ProjectStatus { get; } = new ProjectStatusManager();
        public ProjectFile ProjectFile { get; } = new ProjectFile();
        public MapViewAccessor MapView { get; private set; }
        public DataTableContainer DataTables { get; } = new DataTableContainer();
        public ProjectRootBackNode ProjectRoot { get; private set; }

        public void Start()
        {
            ServiceLocator.Register("ResultDataService.TsContainerService", new TsContainerService());
            RootWorkItem.Workspaces.Add(LeftWorkspace, "LeftTabWorkspace");
            RootWorkItem.Workspaces.Add(MdiWorkspace, "ShellMdiContentWorkspace");
            RootWorkItem.UIExtensionSites.RegisterSite("AnimationPage", AnimationPage);
            MapView = new MapViewAccessor(Log);
            RootWorkItem.Services.Add<ILogService>(new LogService(this));
            RootWorkItem.Services.Add<IProjectStatusManager>(ProjectStatus);
            RootWorkItem.Services.Add<IProjectFileOperations>(ProjectFile);
            RootWorkItem.Services.Add<IMapViewAccessor>(MapView);
            RootWorkItem.Services.Add<IDataTableContainer>(DataTables);
            RootWorkItem.Items.AddNew<Module>().Load();
            NewProject();
        }

        public void Log(string message)
        {
            LogBox.AppendText(message + Environment.NewLine);
        }

        public void Fire(string topic, EventArgs e)
        {
            RootWorkItem.EventTopics[topic].Fire(this, e, null, PublicationScope.Global);
        }

        /// <summary>As the simulation module does when a run has written its result files.</summary>
        public void OpenResultFiles(IEnumerable<string> paths)
        {
            Fire("topic://RunSimulation/RunSimulationFinished", new RunSimEndEventArgs(paths.ToList()));
        }

        public void NewProject()
        {
            CloseProject();
            ProjectRoot = new ProjectRootBackNode();
            Fire("HookModuleToProjectRoot", new HookModuleEventArgs(ProjectRoot));
            Fire("topic://Shell/PreProjcetUpdated", new OpenOrNewProjectEventArgs(ProjectRoot));
            ProjectStatus.SetModified(false);
        }

        public void SaveProject(string path)
        {
            if (ProjectRoot == null)
                return;
            Fire("NotifyUpdateModuleProjectDataBeforeSave", new HookModuleEventArgs(ProjectRoot));
            ProjectFile.LayoutManager.Clear();
            // The shell's own layout: the module's views shown in the content workspace, by their keys.
            foreach (var view in RootWorkItem.Services.Get<IResultModuleViewAccessor>().WorkItem.SmartParts.Where(v => MdiWorkspace.SmartParts.Contains(v.Value)))
                ProjectFile.LayoutManager.AddItemPropertyValuePair(ShellLayoutSection, view.Key, null);
            Fire("topic://Shell/ProjectItemsLayoutRestoreOrSave", new LANNOLOR.Amelia.Infrastructure.Interface.EventArgs<bool>(false));
            ProjectFile.Save(path, ProjectRoot.CollectNodesData());
            ProjectStatus.SetModified(false);
        }

        public void OpenProject(string path)
        {
            CloseProject();
            var nodes = ProjectFile.Load(path);
            ProjectRoot = new ProjectRootBackNode();
            Fire("HookModuleToProjectRoot", new HookModuleEventArgs(ProjectRoot));
            ProjectRoot.RestoreNodesData(nodes);
            Fire("topic://Shell/PreProjcetUpdated", new OpenOrNewProjectEventArgs(ProjectRoot));
            var views = RootWorkItem.Services.Get<IResultModuleViewAccessor>();
            foreach (var viewName in (ProjectFile.LayoutManager.ItemLayoutProperties(ShellLayoutSection) ?? new Dictionary<string, object>()).Keys.ToList())
            {
                var view = views.GetViewFromName(viewName);
                if (view != null)
                    MdiWorkspace.Show(view);
            }
            Fire("topic://Shell/ProjectItemsLayoutRestoreOrSave", new LANNOLOR.Amelia.Infrastructure.Interface.EventArgs<bool>(true));
            ProjectStatus.SetModified(false);
        }

        public void CloseProject()
        {
            if (ProjectRoot == null)
                return;
            Fire("topic://Shell/ProjectClosing", EventArgs.Empty);
            ProjectFile.LayoutManager.Clear();
            ProjectRoot = null;
            ProjectStatus.SetModified(false);
        }

        private class LogService : ILogService
        {
            private readonly ShellBootstrap _shell;
            public LogService(ShellBootstrap shell) { _shell = shell; }
            public void AddToView(string message, TraceEventType eventType)
            {
                _shell.Log(eventType + ": " + message);
            }
        }
    }
}
