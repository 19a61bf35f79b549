/*
 * Starts the shell without a main form and checks what starting it sets up: the result module's
 * services are registered, its tree view sits in the left workspace under the "Result manager"
 * tab, and the animation page holds one ribbon group of playback buttons plus a track bar.
 */
using System.Linq;
using System.Windows.Forms;
using AmeliaShell;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;
using Xunit;

namespace ResultView.Tests
{
    public class StartTests
    {
        [Fact]
        public void ModuleLoadsIntoTheHost()
        {
            var shell = new ShellBootstrap();
            shell.Start();
            var root = shell.RootWorkItem;

            Assert.NotNull(root.Services.Get<IResultManagerService>());
            Assert.NotNull(root.Services.Get<IDiscreteService<IResultDataset, string>>());
            var accessor = root.Services.Get<IResultModuleViewAccessor>();
            // The tree is looked up by its smart part id under the module's own work item, and
            // must then also be one of the left workspace's smart parts.
            var tree = accessor.WorkItem.SmartParts.Get<ResultTreeView>("TsTreeTabView");
            Assert.Contains(tree, shell.LeftWorkspace.SmartParts.Cast<object>());
            Assert.Equal("Result manager", shell.LeftWorkspace.TabPages[0].Text);

            var group = shell.AnimationPage.Controls.OfType<RibbonPageGroup>().Single();
            // Assert.Equal compares the sequences element by element, so the button order is
            // checked as well as the texts.
            Assert.Equal(new[] { "<<", "Run", ">>", "|<<", "Faster", "Slower", "Save to AVI" },
                group.Items.OfType<ToolStripButton>().Select(b => b.Text));
            // Exactly one hosted control in the group may be a TrackBar; hosts of other controls
            // are not counted.
            Assert.Single(group.Items.OfType<ToolStripControlHost>(), h => h.Control is TrackBar);
        }
    }
}
