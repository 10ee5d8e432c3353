// Ad service stand-in (not the real ad SDK): there is no video. Ads are ready once initialized, and
// Show reports its result on a later frame: Finished, unless a test sets another.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported = true;
        public static bool isInitialized { get; private set; }

        /// <summary>What the next Show reports.</summary>
        public static ShowResult nextResult = ShowResult.Finished;

        public static void Initialize(string gameId) { isInitialized = true; }

        /// <summary>A fresh process: not initialized, supported, and the next ad finishes.</summary>
        internal static void Reset()
        {
            isInitialized = false;
            isSupported = true;
            nextResult = ShowResult.Finished;
        }

        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = nextResult;
            Action report = null;
            report = () =>
            {
                PlayerLoop.frameSteps.Remove(report);
                options?.resultCallback?.Invoke(result);
            };
            PlayerLoop.frameSteps.Add(report);
        }
    }
}
