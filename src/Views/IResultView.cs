/*
 * A result view is an animation subscriber that can also be cleared.
 */
using LANNOLOR.ResultPresenter.ResultTocControl.Interface.TreeNodeData;

namespace LANNOLOR.Amelia.ResultView.Views
{
    public interface IResultView:IAnimationSubscriber
    {
        void Clear();
    }
}
