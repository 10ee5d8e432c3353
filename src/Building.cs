using System;
using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// A building of the base; BaseScene calls OnTap when the player taps it.
/// </summary>
public abstract class Building : MonoBehaviour
{
    public BaseSceneProperties baseSceneProperties;

    public abstract void OnTap();

    /// <summary>
    /// Collects what was generated of one resource ("gold" or "xp") through
    /// players/collectResources; the bar counts up from this building and its sound plays.
    /// </summary>
    protected void CollectResource(string resourceName, IntVariable generated, Action<int, Transform> updateResource, AudioVariable collectSoundFx)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("collect_" + resourceName + "_amount", generated.Value);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("players/collectResources", form, null, callServerWithRetryFunc, false)
                .Subscribe(
                xs =>
                {
                    JSONNode json = NetworkManager.DeserializeJson(xs);
                    if (json == null) return;
                    updateResource(json["player"][resourceName].AsInt, transform);
                    generated.Value = json["player"]["generated_" + resourceName].AsInt;
                    baseSceneProperties.playSoundFx(collectSoundFx);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }
}
