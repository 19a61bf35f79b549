using LANNOLOR.Amelia.ResultView.Interface.Constants;

namespace LANNOLOR.Amelia.ResultView.Constants
{
    /// <summary>
    /// Event topic names for the ResultView module
    /// </summary>
    public class EventTopicNames : LANNOLOR.Amelia.ResultView.Interface.Constants.EventTopicNames
    {
        public const string OpenResultTabularView = @"OpenResultTabularView";

        #region Events of MapView
        /// <summary>
        /// Raised when the result file shown in the map view changes.
        /// </summary>
        public const string ResultFileUpdated = @"topic://ResultViewModule/ResultFileUpdated";
        #endregion

        #region Events of ResultTocView
        /// <summary>
        /// Occurs when ResultTsManager has been loaded
        /// </summary>
        public const string ResultTsManagerLoaded = @"topic://ResultViewModule/ResultTsManagerLoaded";

        /// <summary>
        /// Occurs when an animation range of the temporal axes is change and needed to sync with the TSPlot
        /// </summary>
        public const string AnimationAxesChangingFromTSPlot = @"topic://ResultViewModule/AnimationAxesChangingFromTSPlot";
        #endregion
    }
}
