using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AmeliaShell;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.ResultPresenter.ResultTocControl;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;
using Microsoft.Practices.CompositeUI;

namespace ResultView.Tests
{
    /// <summary>Starts the example host as the program does, with its main form shown.</summary>
    public sealed class TestHost : IDisposable
    {
        public ShellBootstrap Shell { get; } = new ShellBootstrap();
        public MainForm Form { get; }

        public TestHost()
        {
            ResetSingletons();
            Form = new MainForm(Shell);
            Shell.Start();
            Form.Show();
            Pump();
        }

        /// <summary>
        /// Views of earlier hosts in this process stay subscribed to the process-wide animation and
        /// selection services: each host starts with them as a new process has them.
        /// </summary>
        static void ResetSingletons()
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var animation = AnimateService.Instance;
            animation.OnAnimationStateChanged(AnimateState.AnimationStop);
            foreach (var f in typeof(AnimateService).GetFields(any))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(animation, null);
                else if (f.GetValue(animation) is IDictionary d) d.Clear();
            typeof(AnimateService).GetProperty("CurrentAnimateInfo").SetValue(animation, null);
            typeof(AnimateService).GetProperty("AnimationState").SetValue(animation, AnimateState.Initialized);
            animation.Interval = 200;
            foreach (var f in typeof(SelectionService).GetFields(any))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(SelectionService.Instance, null);
        }

        public static string DataPath(string name)
        {
            var dir = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "data", name)))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs", "data", name);
        }

        public WorkItem ModuleWorkItem => Shell.RootWorkItem.Services.Get<IResultModuleViewAccessor>().WorkItem;
        public ResultTreeView Tree => ModuleWorkItem.SmartParts.Get<ResultTreeView>("TsTreeTabView");
        public TsFileControl FileControl => Find<TsFileControl>(Tree);

        public static T Find<T>(Control parent) where T : Control
        {
            return parent.Controls.OfType<T>().FirstOrDefault()
                ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>Calls an instance method, public or not, as the control's own input would.</summary>
        public static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(o, args);

        /// <summary>All nodes of the result tree, parents before their children.</summary>
        public IEnumerable<TreeNode> TreeNodes => All(FileControl.TsTocTree.Nodes);

        static IEnumerable<TreeNode> All(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>Runs a command of the result tree's context menu, on the node when one is given, else on the selected node.</summary>
        public void TreeCommand(string command, TreeNode node = null)
        {
            var tree = FileControl.TsTocTree;
            if (node != null)
                tree.SelectedNode = node;
            tree.ContextMenuStrip.Items.OfType<ToolStripItem>().First(i => i.Text == command).PerformClick();
            Pump();
        }

        /// <summary>The views of the type shown in the content workspace.</summary>
        public T[] Views<T>() => Shell.MdiWorkspace.SmartParts.OfType<T>().ToArray();

        public void Open(params string[] paths)
        {
            Shell.OpenResultFiles(paths);
            Pump();
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }

        public void Dispose()
        {
            Shell.CloseProject();
            Form.Dispose();
        }
    }
}
