// Stand-in for the MapSuite desktop edition's asynchronous animation of result maps: it records whether the
// animation is active, keeps the registered maps and draws them at the animation's current step, and hands
// step jumps to the animation engine (AnimateService), whose timer steps while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;

namespace LANNOLOR.MapSuite.DesktopEdition
{
    // A map that can draw itself at a 0-based step.
    public class AsyncDrawingMap
    {
        readonly Action<int> _draw;
        public AsyncDrawingMap(Action<int> draw) { _draw = draw; }
        public void DrawStep(int step0) => _draw(step0);
    }

    public static class AsyncAnimationManager
    {
        static List<AsyncDrawingMap> _maps = new List<AsyncDrawingMap>();
        public static bool AsyncAnimationActivated { get; private set; }

        public static void ActivateAsyncAnimation(bool active, int stepsCount, int interval, bool isBaseMap)
        {
            AsyncAnimationActivated = active;
            if (active) AnimateService.Instance.Interval = interval;
        }

        public static void RegisterAsyncAnimationMaps(IEnumerable<AsyncDrawingMap> maps) { _maps = maps.ToList(); }

        public static void AnimStart()
        {
            var info = AnimateService.Instance.CurrentAnimateInfo;
            foreach (var m in _maps) m.DrawStep(info == null ? 0 : Math.Max(info.StepNo1 - 1, 0));
        }

        public static void AnimToStep(int step0) => AnimateService.Instance.OnStepMoved(step0);
    }
}
