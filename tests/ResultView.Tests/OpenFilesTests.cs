using System.IO;
using System.Linq;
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

                var files = host.FileControl.TsTocTree.ExportData().GetAllTsFileNodes().ToList();
                Assert.Equal(new[] { sample }, files.Select(f => f.FilePath));
                Assert.Equal(2, files[0].FileProperties.DataTypesContained.Count);
            }
        }
    }
}
