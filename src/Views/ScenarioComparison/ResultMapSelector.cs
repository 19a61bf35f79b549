using System.Collections.Generic;
using System.Windows.Forms;

namespace LANNOLOR.Amelia.ResultView.Views.ScenarioComparison
{
    /// <summary>
    /// Asks which result map to pick elements from: a new map (index 0) or one of the given maps
    /// (index i for caption i-1). SelectResultMap is -1 when nothing is chosen.
    /// </summary>
    public class ResultMapSelector : Form
    {
        private readonly ListBox _mapList = new ListBox { Dock = DockStyle.Fill };

        public ResultMapSelector(List<string> mapCaptions)
        {
            Text = "Select result map";
            Size = new System.Drawing.Size(320, 240);
            StartPosition = FormStartPosition.CenterParent;
            _mapList.Items.Add("New result map");
            foreach (var caption in mapCaptions)
                _mapList.Items.Add(caption);
            _mapList.SelectedIndex = 0;
            _mapList.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_mapList);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public int SelectResultMap
        {
            get { return _mapList.SelectedIndex; }
        }
    }
}
