/*
 * Declares the two handlers an animation listener provides: one for time-step moves carrying
 * AnimateInfo and one for AnimateState changes.
 */
using System;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using LANNOLOR.Services;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public interface IAnimationSubscriber
    {
        void HandleTimeStepMoved(object sender, EventArgs<AnimateInfo> e);
        void HandleAnimationStateChanged(object sender, EventArgs<AnimateState> e);
    }
}
