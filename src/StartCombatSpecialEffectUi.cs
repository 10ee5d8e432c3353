/*
 * Fills in both players' names and portraits from GameState, then hides itself in init. When
 * OnEffectDone is called, it hides again and raises combatStatusEvent with
 * CombatStatus.StartCombat, so listeners learn that combat starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class StartCombatSpecialEffectUi : MonoBehaviour
{

    public CombatStatusUnityEvent combatStatusEvent;
    public Text playerNameText;
    public Text opponentNameText;
    public Image playerProfileImage;
    public Image pvpTargetProfileImage;

    public void init()
    {
        setDetails();
        gameObject.SetActive(false);
    }

    public void OnEffectDone()
    {
        gameObject.SetActive(false);
        // The object is hidden before the event fires, so listeners see it already inactive.
        combatStatusEvent.Invoke(CombatStatus.StartCombat);
    }

    public void setDetails()
    {
        playerNameText.text = GameState.me.playerName;
        opponentNameText.text = GameState.pvpTarget.playerName;
        playerProfileImage.sprite = GameState.PortraitImage(GameState.me.playerPortraitId);
        pvpTargetProfileImage.sprite = GameState.PortraitImage(GameState.pvpTarget.playerPortraitId);
    }
}
