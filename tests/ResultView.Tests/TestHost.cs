using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AmeliaShell;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.ResultPresenter.ResultTocControl;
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
            Form = new MainForm(Shell);
            Shell.Start();
            Form.Show();
            Pump();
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
