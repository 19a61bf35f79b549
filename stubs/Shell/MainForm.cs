// Example host: the main window of the shell stand-in. It lays out what ShellBootstrap builds
// and offers the shell's File and Project menus.
using System;
using System.Linq;
using System.Windows.Forms;

namespace AmeliaShell
{
    public class MainForm : Form
    {
        private readonly ShellBootstrap _shell;

        public MainForm(ShellBootstrap shell)
        {
            _shell = shell;
            Text = "Amelia (example host)";
            Width = 1200;
            Height = 800;
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(shell.LeftWorkspace);
            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            right.Panel1.Controls.Add(shell.MdiWorkspace);
            right.Panel2.Controls.Add(shell.LogBox);
            split.Panel2.Controls.Add(right);
            Load += (s, e) => { split.SplitterDistance = 300; right.SplitterDistance = right.Height - 120; };
            Controls.Add(split);
            Controls.Add(shell.AnimationPage);
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open result files...", null, (s, e) => Pick("Result files (*.res)|*.res|All files|*.*", true, p => _shell.OpenResultFiles(p)));
            file.DropDownItems.Add("Open model data...", null, (s, e) => Pick("Selections (*.txt)|*.txt|All files|*.*", false, p => { _shell.DataTables.Load(p[0]); _shell.Log("Model data opened: " + p[0]); }));
            file.DropDownItems.Add("Exit", null, (s, e) => Close());
            var project = new ToolStripMenuItem("Project");
            project.DropDownItems.Add("New", null, (s, e) => _shell.NewProject());
            project.DropDownItems.Add("Open...", null, (s, e) => Pick("Project (*.rvp)|*.rvp", false, p => _shell.OpenProject(p[0])));
            project.DropDownItems.Add("Save...", null, (s, e) =>
            {
                using (var dialog = new SaveFileDialog { Filter = "Project (*.rvp)|*.rvp" })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        Run(() => _shell.SaveProject(dialog.FileName));
            });
            project.DropDownItems.Add("Close", null, (s, e) => _shell.CloseProject());
            menu.Items.Add(file);
            menu.Items.Add(project);
            Controls.Add(menu);
            MainMenuStrip = menu;
            shell.ProjectStatus.ModifiedChanged += (s, e) => Text = "Amelia (example host)" + (shell.ProjectStatus.Modified ? " *" : "");
        }

        private void Pick(string filter, bool many, Action<string[]> open)
        {
            using (var dialog = new OpenFileDialog { Filter = filter, Multiselect = many })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Run(() => open(dialog.FileNames));
        }

        private void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) { _shell.Log("Error: " + ex.Message); MessageBox.Show(this, ex.Message, "Error"); }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var shell = new ShellBootstrap();
            var form = new MainForm(shell);
            shell.Start();
            form.Shown += (s, e) => { if (args.Any()) shell.OpenResultFiles(args.Select(System.IO.Path.GetFullPath)); };
            Application.Run(form);
        }
    }
}
