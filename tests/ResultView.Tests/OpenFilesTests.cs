/*
 * Checks that opening a missing path is skipped without error, and that files reported to the
 * shell before its form is shown reach the tree once the form loads.
 */
using System.IO;
using System.Linq;
using AmeliaShell;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;
using Xunit;

namespace ResultView.Tests
{
    public class OpenFilesTests
    {
        [Fact]
        public void OpenedFilesAppearInTheTreeAndMissingOnesAreSkipped()
        {
            using (var host = new TestHost())
            {
                var sample = TestHost.DataPath("sample.res");
                host.Open(sample, Path.Combine(Path.GetTempPath(), "missing.res"));

                // Only the readable file is listed. Its properties name two data types, which are
                // the sample's two item sets.
                var files = host.FileControl.TsTocTree.ExportData().GetAllTsFileNodes().ToList();
                Assert.Equal(new[] { sample }, files.Select(f => f.FilePath));
                Assert.Equal(2, files[0].FileProperties.DataTypesContained.Count);
            }
        }

        [Fact]
        public void FilesReportedBeforeTheTreeLoadsAreAddedWhenItLoads()
        {
            // Builds the shell and form directly, without a TestHost, so the form is not yet
            // shown.
            var shell = new ShellBootstrap();
            using (var form = new MainForm(shell))
            {
                shell.Start();
                var sample = TestHost.DataPath("sample.res");
                shell.OpenResultFiles(new[] { sample });
                var tree = TestHost.Find<LANNOLOR.ResultPresenter.ResultTocControl.TsFileControl>(shell.LeftWorkspace).TsTocTree;
                // The tree is still empty while the form is unshown.
                Assert.Empty(tree.ExportData().GetAllTsFileNodes());

                form.Show();
                // Pumping lets the form's load handlers run and add the queued file.
                TestHost.Pump();
                Assert.Equal(new[] { sample }, tree.ExportData().GetAllTsFileNodes().Select(f => f.FilePath));
                Assert.Equal(new[] { "sample.res" }, tree.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
            }
        }
    }
}
