// Stand-in for UnityEngine.Advertisements (ads): an ad is always ready, and Show reports at once
// through the callback that the ad was skipped, unless a test sets StandInAds.Result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId) { return StandInAds.Ready; }
        public static void Show(string placementId, ShowOptions showOptions)
        {
            StandInAds.Shown++;
            showOptions?.resultCallback?.Invoke(StandInAds.Result);
        }
    }

    /// <summary>The stand-in ads' controls, for a test's own calls.</summary>
    public static class StandInAds
    {
        /// <summary>What Show reports; Skipped unless a test sets another result.</summary>
        public static ShowResult Result = ShowResult.Skipped;
        /// <summary>What IsReady answers; true by default.</summary>
        public static bool Ready = true;
        /// <summary>How many ads were shown.</summary>
        public static int Shown;
        internal static void Reset() { Result = ShowResult.Skipped; Ready = true; Shown = 0; }
    }
}
