// Stand-in for the ResultPresenter result-TOC interface library: the animation engine (AnimateService),
// its time axes and state, and the tree-change event data.
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.Services;

namespace LANNOLOR.ResultPresenter.ResultTocControl.Interface
{
    public enum AnimateState { Initialized, Running, Pause, Pausing, Over, AnimationStop }

    public enum TsNodeAction { Remove, Update, Reload, FileRemoved = Remove, FileMetaDataChanged = Update, FileLocationChanged = Reload }

    public class TsTimeAxis : List<IList<DateTime>> { }

    public class AnimationTimeAxes
    {
        public AnimationTimeAxes(IEnumerable<DateTime> times) { DateTimes = times.Distinct().OrderBy(t => t).ToList(); }
        public IList<DateTime> DateTimes { get; }
        public int StepsCount => DateTimes.Count;
        // step is 1-based (the animation's StepNo1), clamped to the axis.
        public DateTime GetBaseStepDatetime(int step) => DateTimes[Math.Max(0, Math.Min(DateTimes.Count - 1, step - 1))];
    }

    public class AnimateInfo
    {
        public AnimationTimeAxes Axes { get; set; }
        public int StepNo1 { get; set; }
        public bool Succeeded { get; set; }
    }

    public class TsFileTreeNodeEventArgs : System.EventArgs
    {
        public TsFileTreeNodeEventArgs(TsNodeAction action, TsFileProperties file) { Action = action; TsFile = file; TsFileList = new[] { file }; }
        public TsNodeAction Action { get; }
        public TsFileProperties TsFile { get; }
        public IEnumerable<TsFileProperties> TsFileList { get; }
    }

    public class AnimateService
    {
        public const int MinInterval = 25, MaxInterval = 3200;
        public static AnimateService Instance { get; } = new AnimateService();

        readonly Dictionary<int, IDictionary<string, TsTimeAxis>> _sources = new Dictionary<int, IDictionary<string, TsTimeAxis>>();
        readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 200 };

        AnimateService() { _timer.Tick += (s, e) => { if (CurrentAnimateInfo.StepNo1 >= StepsCount) OnAnimationStateChanged(AnimateState.Over); else OnStepMoved(CurrentAnimateInfo.StepNo1); }; }

        public event EventHandler<EventArgs<AnimateInfo>> TimeStepMoved;
        public event EventHandler<EventArgs<AnimateState>> AnimationStateChanged;
        public event EventHandler<EventArgs<AnimationTimeAxes>> AnimationAxesChanged;

        public AnimateInfo CurrentAnimateInfo { get; private set; }
        public AnimateState AnimationState { get; private set; }
        public bool IsAnimated => AnimationState == AnimateState.Running || AnimationState == AnimateState.Pause || AnimationState == AnimateState.Pausing;
        public int StepsCount => CurrentAnimateInfo?.Axes?.StepsCount ?? 0;
        public int Interval { get { return _timer.Interval; } set { _timer.Interval = Math.Max(MinInterval, Math.Min(MaxInterval, value)); } }

        public void OnUpdateAxes(IDictionary<string, TsTimeAxis> axes, int sourceKey)
        {
            if (axes == null || axes.Count == 0) _sources.Remove(sourceKey); else _sources[sourceKey] = axes;
            var merged = new AnimationTimeAxes(_sources.Values.SelectMany(d => d.Values).SelectMany(a => a).SelectMany(l => l));
            if (CurrentAnimateInfo == null) CurrentAnimateInfo = new AnimateInfo();
            CurrentAnimateInfo.Axes = merged;
            CurrentAnimateInfo.StepNo1 = Math.Min(CurrentAnimateInfo.StepNo1, merged.StepsCount);
            AnimationAxesChanged?.Invoke(this, new EventArgs<AnimationTimeAxes>(merged));
        }

        public void OnAnimationStateChanged(AnimateState state)
        {
            AnimationState = state;
            _timer.Enabled = state == AnimateState.Running && StepsCount > 0;
            AnimationStateChanged?.Invoke(this, new EventArgs<AnimateState>(state));
        }

        // The step is a 0-based index; CurrentAnimateInfo.StepNo1 is 1-based.
        public void OnStepMoved(int step)
        {
            if (StepsCount == 0) return;
            CurrentAnimateInfo.StepNo1 = Math.Max(1, Math.Min(StepsCount, step + 1));
            CurrentAnimateInfo.Succeeded = false;
            TimeStepMoved?.Invoke(this, new EventArgs<AnimateInfo>(CurrentAnimateInfo));
        }

        // Back to "not started" without an event (used by the animation bar's reset).
        internal void ResetStep() { if (CurrentAnimateInfo != null) CurrentAnimateInfo.StepNo1 = 0; }
    }
}
