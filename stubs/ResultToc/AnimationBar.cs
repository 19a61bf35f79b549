// Stand-in for the ResultPresenter result-TOC control library: the animation bar (step position and the
// button logic that drives AnimateService) and the event data the result tree raises.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;

namespace LANNOLOR.ResultPresenter.ResultTocControl
{
    public enum AniBarButton { Backward, Run, Pause, Forward, Rerun, Faster, Slower, SaveToAvi, TrackBar, Prev = Backward, Next = Forward }

    public class NewResultMapArgs : System.EventArgs
    {
        public NewResultMapArgs(IEnumerable<ResultMapLayer> layers) { MapLayers = layers; }
        public IEnumerable<ResultMapLayer> MapLayers { get; }
    }

    public class NewTsPlotArgs : System.EventArgs
    {
        public NewTsPlotArgs(IList<TsDataId> tsData) { TsData = tsData; }
        public IList<TsDataId> TsData { get; }
    }

    public class PickTsIdFromMapArg : System.EventArgs
    {
        public PickTsIdFromMapArg(TsFileProperties file, TsItemSet itemSet, Func<IList<TsDataId>, bool> callback) { TsFile = file; ItemSet = itemSet; PickedCallback = callback; }
        public TsFileProperties TsFile { get; }
        public TsItemSet ItemSet { get; }
        public Func<IList<TsDataId>, bool> PickedCallback { get; }
    }

    public class AnimationBar : Control
    {
        static AnimateService Svc => AnimateService.Instance;

        public AnimationBar()
        {
            Svc.AnimationAxesChanged += OnAxes;
            Svc.TimeStepMoved += OnStep;
            Svc.AnimationStateChanged += OnState;
        }

        public event EventHandler<EventArgs<IDictionary<AniBarButton, bool>>> AnimationButtonStatusChanged;
        public int AxisTimeNum { get; set; }
        public int TotalTimeSteps { get; private set; }

        void OnAxes(object s, EventArgs<AnimationTimeAxes> e) { TotalTimeSteps = e.Item.StepsCount; AxisTimeNum = Math.Min(AxisTimeNum, TotalTimeSteps); UpdateButtonState(-1); }
        void OnStep(object s, EventArgs<AnimateInfo> e) { UpdateButtonState(e.Item.StepNo1); }
        void OnState(object s, EventArgs<AnimateState> e) { UpdateButtonState(-1); }

        public void AnimationReset()
        {
            AxisTimeNum = 0;
            Svc.ResetStep();
            if (Svc.IsAnimated) Svc.OnAnimationStateChanged(AnimateState.AnimationStop);
            else UpdateButtonState(-1);
        }

        // step >= 0 moves the bar to that 1-based step first; -1 keeps the position.
        public void UpdateButtonState(int step)
        {
            TotalTimeSteps = Svc.StepsCount;
            if (step >= 0) AxisTimeNum = step;
            bool has = TotalTimeSteps > 0, run = Svc.AnimationState == AnimateState.Running;
            var d = new Dictionary<AniBarButton, bool>
            {
                [AniBarButton.Run] = has && !run,
                [AniBarButton.Pause] = has && run,
                [AniBarButton.Backward] = has && AxisTimeNum > 1,
                [AniBarButton.Forward] = has && AxisTimeNum < TotalTimeSteps,
                [AniBarButton.Rerun] = has,
                [AniBarButton.Faster] = has && Svc.Interval > AnimateService.MinInterval,
                [AniBarButton.Slower] = has && Svc.Interval < AnimateService.MaxInterval,
                [AniBarButton.SaveToAvi] = has && !run,
                [AniBarButton.TrackBar] = has
            };
            AnimationButtonStatusChanged?.Invoke(this, new EventArgs<IDictionary<AniBarButton, bool>>(d));
        }

        public void DoAnimationAction(AniBarButton button)
        {
            if (Svc.StepsCount == 0) return;
            switch (button)
            {
                case AniBarButton.Run:
                    if (AxisTimeNum >= Svc.StepsCount) { AxisTimeNum = 0; Svc.ResetStep(); }
                    Svc.OnAnimationStateChanged(AnimateState.Running);
                    if (Svc.CurrentAnimateInfo.StepNo1 < 1) Svc.OnStepMoved(0);
                    break;
                case AniBarButton.Pause:
                    Svc.OnAnimationStateChanged(AnimateState.Pause);
                    break;
                case AniBarButton.Backward:
                case AniBarButton.Forward:
                case AniBarButton.Rerun:
                    if (Svc.AnimationState != AnimateState.Pause) Svc.OnAnimationStateChanged(AnimateState.Pause);
                    Svc.OnStepMoved(button == AniBarButton.Rerun ? 0 : AxisTimeNum - 1 + (button == AniBarButton.Forward ? 1 : -1));
                    break;
                case AniBarButton.Faster: Svc.Interval /= 2; break;
                case AniBarButton.Slower: Svc.Interval *= 2; break;
            }
            UpdateButtonState(-1);
        }

        protected override void Dispose(bool disposing)
        {
            Svc.AnimationAxesChanged -= OnAxes;
            Svc.TimeStepMoved -= OnStep;
            Svc.AnimationStateChanged -= OnState;
            base.Dispose(disposing);
        }
    }
}
