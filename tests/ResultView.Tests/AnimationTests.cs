/*
 * Tests the animation bar against a real shell built by TestHost with sample.res open. Each test
 * shows maps or plots through tree commands and presses the bar's buttons. It then checks the step
 * from the animation service, the map's and plot's private state read by reflection, and the track
 * bar. Saving to AVI runs through Modal, which records message boxes by their text and hands any
 * other dialog to a callback. Animation runs are awaited with PumpUntil, which runs the form's
 * messages on the test thread so that the animation's ticks can fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Amelia.ResultView.Views;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using Xunit;
using MapControl = LANNOLOR.Chart.Map.ResultMapViewThinkgeo.ResultMapView;

namespace ResultView.Tests
{
    // Jobs 7 and 8. AnimateService is a process-wide singleton: each test starts and leaves it afresh, as a new program would.
    public class AnimationTests : IDisposable
    {
        /// <summary>
        /// Reflection flags for reading private fields of the map control, the plot and the dialogs
        /// under test.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        static AnimateService Svc => AnimateService.Instance;
        readonly TestHost _host;
        readonly List<string> _messages = new List<string>();

        public AnimationTests()
        {
            // Each test gets its own host with the same result file, so the results asserted
            // below, such as 14 steps, hold from a known start.
            _host = new TestHost();
            _host.Open(TestHost.DataPath("sample.res"));
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// The single ribbon group on the shell's animation page, read as a ToolStrip so that its
        /// buttons and hosted control can be reached.
        /// </summary>
        ToolStrip Group => _host.Shell.AnimationPage.Controls.OfType<RibbonPageGroup>().Single();
        ToolStripButton Btn(int i) => Group.Items.OfType<ToolStripButton>().ElementAt(i); // <<, Run, >>, |<<, Faster, Slower, Save to AVI
        /// <summary>
        /// The group's only hosted control is the track bar, which maps the steps onto values 0 to
        /// 10.
        /// </summary>
        TrackBar Track => (TrackBar)Group.Items.OfType<ToolStripControlHost>().Single().Control;
        IEnumerable<ResultMapView> Maps => _host.Shell.MdiWorkspace.SmartParts.OfType<ResultMapView>();
        /// <summary>
        /// The map control's own step index is zero-based, so it reads one less than Step, which is
        /// one-based; the tests compare them as step - 1.
        /// </summary>
        static int StepOf(ResultMapView m) => (int)typeof(MapControl).GetField("_step0", Any).GetValue(m.Map);
        int Step => Svc.CurrentAnimateInfo.StepNo1;

        // Selects the tree node with the text and runs a context-menu command on it.
        void Tree(string node, string command) => _host.TreeCommand(command, _host.TreeNodes.First(n => n.Text.StartsWith(node)));

        static void PumpUntil(Func<bool> done)
        {
            // Application.DoEvents lets the animation timer tick on this thread, checking every 10
            // ms. The final assert turns a 10 second timeout into a test failure instead of a
            // hang.
            for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
            Assert.True(done());
        }

        // Runs a modal call; message boxes are recorded by text and closed, other forms go to the handler (after the tick, so that
        // the message boxes it raises are seen too).
        void Modal(Action call, Action<Form> handle)
        {
            // busy stops the timer from handing the same dialog to the handler again while an
            // earlier call is still running.
            bool busy = false;
            using (var t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    // The last open form other than the main window is the current modal one. A
                    // form with a private msgbox_text field counts as a message box.
                    var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x != _host.Form);
                    var text = f?.GetType().GetField("msgbox_text", Any)?.GetValue(f) as string;
                    if (text != null) { _messages.Add(text); f.Close(); }
                    else if (f != null && !busy) { busy = true; f.BeginInvoke((Action)(() => { handle(f); busy = false; })); }
                };
                t.Start();
                // call blocks inside the dialog's own message loop, and the timer keeps ticking
                // there. The timer is only disposed once every dialog has closed and call has
                // returned.
                call();
            }
        }

        // Types into the field (a number field's own text box, as a user clearing it does).
        static void Set(Form f, string name, string text)
        {
            // Controls.Find searches child controls too, and Single fails the test if the name is
            // missing or repeated.
            var c = f.Controls.Find(name, true).Single();
            (c.Controls.OfType<TextBox>().FirstOrDefault() ?? c).Text = text;
            // Value is only set for a non-empty text, so "" leaves the field blank, as the
            // refused-input cases need.
            if (c is NumericUpDown u && text != "") u.Value = decimal.Parse(text);
        }

        [Fact]
        public void RunMovesTheStepsThatMapsAndPlotsDrawAndTheTrackFollows()
        {
            // Run stays disabled until a map or plot is shown.
            Assert.False(Btn(1).Enabled);
            Tree("Discharge", "Show on result map");
            Tree("Water Level", "Plot time series");
            var map = Maps.Single();
            var plot = TestHost.Find<LANNOLOR.Chart.TSPlot.TsPlotView>(_host.Shell.MdiWorkspace.SmartParts.OfType<TSPlotView>().Single());
            Assert.True(Btn(1).Enabled && Track.Enabled);

            Btn(1).PerformClick();
            Assert.Equal("Pause", Btn(1).Text);
            // A step of at least 4 means several ticks have passed before the pause.
            PumpUntil(() => Step >= 4);
            Btn(1).PerformClick();
            Assert.Equal(AnimateState.Pause, Svc.AnimationState);
            int step = Step;
            Assert.Equal(step - 1, StepOf(map));
            Assert.Equal(Svc.CurrentAnimateInfo.Axes.DateTimes[step - 1], typeof(LANNOLOR.Chart.TSPlot.TsPlotView).GetField("_cursor", Any).GetValue(plot));
            // Integer division against the 14 steps: at step 4 the track shows 40 / 14 = 2.
            Assert.Equal(10 * step / 14, Track.Value);

            // Dragging the track seeks to TotalTimeSteps * value / 10 (+1 below the end).
            Track.Value = 5;
            Assert.Equal(8, Step);
            Assert.Equal(7, StepOf(map));
            Assert.Equal(5, Track.Value);
            Track.Value = 10;
            Assert.Equal(14, Step);
        }

        [Fact]
        public void ButtonsStepAndTimeAndTheEndOrAClosedMapResetsTheBar()
        {
            Tree("Discharge", "Show on result map");
            Btn(2).PerformClick();
            Btn(2).PerformClick();
            Btn(2).PerformClick();
            // Three presses of >> end on step 3, and one << goes back to step 2, with the map at
            // zero-based 1.
            Assert.Equal(3, Step);
            Btn(0).PerformClick();
            Assert.Equal(2, Step);
            Assert.Equal(1, StepOf(Maps.Single()));
            Btn(3).PerformClick();
            Assert.Equal(1, Step);

            Btn(1).PerformClick();
            PumpUntil(() => Svc.AnimationState == AnimateState.Over);
            // When the run ends it stops on the last step, but the track goes back to 0 and the
            // button reads Run again.
            Assert.Equal(14, Step);
            Assert.Equal(0, Track.Value);
            Assert.Equal("Run", Btn(1).Text);

            // A second map joins; closing one while running stops and resets the bar, and Run starts the rest again.
            Tree("Water Level", "Show on result map");
            var maps = Maps.ToList();
            Btn(1).PerformClick();
            PumpUntil(() => Step >= 3);
            _host.Shell.MdiWorkspace.Close(maps[0]);
            Assert.Equal(AnimateState.AnimationStop, Svc.AnimationState);
            Assert.Equal("Run", Btn(1).Text);
            Btn(1).PerformClick();
            // The restart begins at step 1 and keeps the 14 steps of the result file.
            Assert.Equal(1, Step);
            PumpUntil(() => Step >= 3);
            Assert.Equal(Step - 1, StepOf(maps[1]));
            Assert.Equal(14, Svc.StepsCount);
        }

        [Fact]
        public void SaveToAviWritesTheChosenStepsAsFrames()
        {
            // A map closed before (kept cached) is not the one saved.
            Tree("Water Level", "Show on result map");
            var closed = Maps.Single();
            Tree("Discharge", "Show on result map");
            _host.Shell.MdiWorkspace.Close(closed);
            // Filled with the dialog's private _resultMapView, to check which map the dialog chose
            // to save.
            object saving = null;
            var path = Path.Combine(Path.GetTempPath(), "anim-test.avi");
            // File.Delete does not throw when the file is missing; this clears a file left by an
            // earlier run.
            File.Delete(path);
            var saved = new List<int>();
            // Each step the service moves to while saving is recorded, so the frames written can
            // be compared.
            Svc.TimeStepMoved += (s, e) => saved.Add(e.Item.StepNo1);
            Modal(() => Btn(6).PerformClick(), f =>
            {
                saving = f.GetType().GetField("_resultMapView", Any).GetValue(f);
                Set(f, "numericUpDownStartTS", "3");
                Set(f, "numericUpDownSaveEvery", "2");
                Set(f, "numericUpDownFPS", "5");
                Set(f, "textBoxAviFileName", path);
                ((Button)f.Controls.Find("buttonSaveAvi", true)[0]).PerformClick();
            });
            // No message box means the save went through without an error.
            Assert.Empty(_messages);
            Assert.Same(Maps.Single(), saving);
            // Starting at 3 and saving every 2nd step gives 3, 5, 7, 9, 11, 13, so six frames.
            Assert.Equal(new[] { 3, 5, 7, 9, 11, 13 }, saved);

            // The frame rate, frame count and frame size handed to the writer, as the file's main header holds them.
            var size = Maps.Single().GetAnimationRectangle().Size;
            var avi = File.ReadAllBytes(path);
            // The index of the "avih" chunk id plus 8 skips the id and its 4-byte size, landing on
            // the main AVI header's fields.
            int avih = System.Text.Encoding.ASCII.GetString(avi).IndexOf("avih") + 8;
            // Offset 0 is microseconds per frame (1,000,000 / 5 fps = 200000), 16 is the total
            // frames (6), and 32 and 36 are the width and height.
            Assert.Equal(new[] { 200000, 6, size.Width, size.Height }, new[] { 0, 16, 32, 36 }.Select(at => BitConverter.ToInt32(avi, avih + at)));
            File.Delete(path);
        }

        [Fact]
        public void SaveToAviSaysWhenThereIsNothingToSaveAndRefusesBadInput()
        {
            // With no map shown the button only raises a message box; the handler closes any
            // dialog that opens anyway.
            Modal(() => Btn(6).PerformClick(), f => f.Close());
            Tree("Discharge", "Show on result map");
            _host.Shell.MdiWorkspace.Close(Maps.Single()); // the map stays cached, but is no shown map
            Modal(() => Btn(6).PerformClick(), f => f.Close());
            // A map view is fetched by its name from the module's view accessor and shown without
            // any layers.
            var empty = _host.Shell.RootWorkItem.Services.Get<LANNOLOR.Amelia.ResultView.Interface.IResultModuleViewAccessor>().GetViewFromName("ResultMapAtY2024D1H2M3S4");
            _host.Shell.MdiWorkspace.Show(empty); // a map without layers has no steps
            Modal(() => Btn(6).PerformClick(), f => f.Close());
            _host.Shell.MdiWorkspace.Close(empty);
            const string noMap = "There are no result map views, no animation can be found.";
            // The three attempts give the no-map message twice and then the no-steps message, in
            // that order.
            Assert.Equal(new[] { noMap, noMap, "There are no animation steps." }, _messages);
            _messages.Clear();

            Tree("Discharge", "Show on result map");
            var path = Path.Combine(Path.GetTempPath(), "anim-refused.avi");
            File.Delete(path);
            // Each case leaves one field bad in turn: save every blank, start after end, an empty
            // path, then a path under the output file name, which is not a folder.
            var cases = new[] // start, end, save every, path
            {
                new[] { "1", "5", "", path }, new[] { "6", "5", "1", path }, new[] { "1", "5", "1", "" }, new[] { "1", "5", "1", Path.Combine(path, "x.avi") },
            };
            int n = 0;
            Modal(() => Btn(6).PerformClick(), f =>
            {
                // Once the four cases are used up the dialog is closed, so the modal call returns.
                if (n == cases.Length) { f.Close(); return; }
                var c = cases[n++];
                var names = new[] { "numericUpDownStartTS", "numericUpDownEndTS", "numericUpDownSaveEvery", "textBoxAviFileName" };
                for (int i = 0; i < 4; i++) Set(f, names[i], c[i]);
                ((Button)f.Controls.Find("buttonSaveAvi", true)[0]).PerformClick();
            });
            // The first three cases give these messages in order; the fourth case's message is
            // checked by its start only.
            Assert.Equal(new[] { "The input value has to be numeric", "Time step must be an integer", "Please input proper file path and file name" }, _messages.Take(3));
            Assert.StartsWith("Error occurred when saving the AVI.", _messages[3]); // a path that cannot be created
            // None of the refused inputs creates the file.
            Assert.False(File.Exists(path));
        }
    }
}
