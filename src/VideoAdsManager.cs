/*
 * Static wrapper around Unity Ads rewarded video. ShowAds stores a completion callback and asks
 * the server for a video key through preWatchAds, with retry. DoShowAds saves that key in
 * GameState and plays the rewardedVideo placement. HandleShowResult calls the stored callback only
 * when the video finished.
 */
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;

public class VideoAdsManager
{
    /// <summary>
    /// A single slot, so a second ShowAds call replaces the callback of any earlier one.
    /// </summary>
    private static GameDelegate afterVideoAdFinishedFunc;

    private const string placementId = "rewardedVideo";

    public static bool IsReady()
    {
        return Advertisement.IsReady(placementId);
    }

    public static void ShowAds(GameDelegate afterVideoAdFinishedFunc)
    {
        VideoAdsManager.afterVideoAdFinishedFunc = afterVideoAdFinishedFunc;

        // Get the key to be encrypted with player token
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate
        {
            NetworkManager.CreatePost("players/preWatchAds", form, null, callServerWithRetryFunc)
            .Subscribe(
                xs => {
                    DoShowAds(xs);
                },
                ex => {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    public static void DoShowAds(string res)
    {
        MessageDialogue.Hide();

        JSONNode json = NetworkManager.DeserializeJson(res);
        // An unparsable response returns before the ad is shown, so the callback never runs.
        if (json == null) return;
        // Later hashed and cleared by BaseScene's collect request.
        GameState.me.videoKey = json["player"]["current_video_key"].Value;

        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;
        Advertisement.Show(placementId, options);
    }

    static void HandleShowResult(ShowResult result)
    {
        // Skipped and failed results only log, so no reward callback runs for them.
        if (result == ShowResult.Finished)
        {
            if (afterVideoAdFinishedFunc != null)
            {
                afterVideoAdFinishedFunc();
            }
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video was skipped - Do NOT reward the player");

        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
        }
    }
}
