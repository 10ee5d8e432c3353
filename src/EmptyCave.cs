/*
 * Offers and buys the next cave from the empty slot. A tap prices it with CaveManager.BuyCaveCost
 * and shows a confirm dialog whose confirm button runs AddCave. The server's answer reloads
 * GameState.me, then the base's CaveManager clears and rebuilds every cave and monster.
 */
using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// The slot under the last cave. Tapping it offers the next cave at CaveManager.BuyCaveCost; buying
/// it asks the server (players/addCave) and rebuilds the caves from the answer.
/// </summary>
public class EmptyCave : MonoBehaviour
{
    public BaseSceneProperties baseSceneProperties;

    [HideInInspector]
    public int caveIndex;

    public void init(int caveIndex)
    {
        this.caveIndex = caveIndex;
    }

    public void OnTap()
    {
        BuyCaveCostObj cost = CaveManager.BuyCaveCost(caveIndex);
        string message = string.Format("Buy a new cave for {0} Gold and {1} Orbs?",
            GameUtil.FormatInteger(cost.goldCost), GameUtil.FormatInteger(cost.xpCost));
        MessageDialogue.ShowMessage(message, MessageDialogue.Type.Confirm, AddCave);
    }

    public void AddCave()
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);

        GameDelegate callServerWithRetryFunc = null;
        // Declared before it is assigned so the delegate can hand itself to CreatePost and
        // ErrorResponse, which lets them retry the same post.
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("players/addCave", form, null, callServerWithRetryFunc)
                .Subscribe(
                xs =>
                {
                    AddCaveRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    void AddCaveRes(string res)
    {
        MessageDialogue.Hide();
        JSONNode json = NetworkManager.DeserializeJson(res);
        // An unparsable answer leaves the player data and caves untouched.
        if (json == null) return;

        GameState.me.LoadData(json);

        CaveManager caveManager = baseSceneProperties.caveManager;
        // Cleared first so that init builds the caves again from the reloaded data.
        caveManager.destroyAllCaveAndMonsters();
        caveManager.init();
    }
}
