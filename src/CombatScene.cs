/*
 * Drives the combat scene. Init checks connection and PvP target and raises PreStartCombat.
 * onCombatStatusUpdate shows the start effect or resets the timer and hp totals, and Update counts
 * combat time. After 99 seconds the side with the higher remaining hp fraction decides win or
 * loss, and ties go to the player. One finger pans the combat world, two fingers pinch-zoom, and a
 * double tap toggles zoom.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class CombatScene : Scene, ControlInterface
{
    /// <summary>
    /// Maximum gap in seconds between two taps of a double tap. It is scaled to milliseconds for
    /// the comparison.
    /// </summary>
    private const float DOUBLE_CLICK_TIME_DELTA = 0.35f;

    [Header("Pan")]
    private Vector3 offset;
    float dist;

    [Header("Zoom")]
    public float zoomSpeed = 5;

    public CombatStatusUnityEvent combatStatusEvent;
    public FloatVariable combatTime;

    public CombatSceneProperties combatSceneProperties;

    /// <summary>
    /// Running and total team hp, summed from monster Stamina at StartCombat and changed by
    /// OnMonsterHpChange.
    /// </summary>
    int myMonsterCurrentHp;
    int myMonsterTotalHp;
    int enemyMonsterCurrentHp;
    int enemyMonsterTotalHp;

    /// <summary>
    /// True means the next tap starts a new double-tap pair.
    /// </summary>
    bool doubleClickFirstClick = true;

    public override void init()
    {
        combatSceneProperties.init(this);

        if (GameState.me.gameStatus != "in_game")
        {
            // Show an error and return to splash scene to try to reconnect
            stopGameEvent.Invoke();

            MessageDialogue.ShowMessage("You have been disconnected because your base is being attacked.",
                MessageDialogue.Type.Close, null, ReturnToSplashScene, false, null, "Reconnect");
        }
        else if (GameState.pvpTarget.playerName == null)
        {
            GameUtil.EditorError("NO PVP TARGET!");
        }
        else
        {
            combatStatusEvent.Invoke(CombatStatus.PreStartCombat);
        }

        base.init();
    }

    private void Update()
    {
        if (combatSceneProperties.combatWorld.currentCombatStatus == CombatStatus.StartCombat)
        {
            combatTime.SetValue(combatTime.Value + Time.deltaTime);
            // For example, with my team at 600/1000 (0.6) and the enemy at 500/1000 (0.5) the
            // result is WinCombat. Equal fractions also give a win.
            if (combatTime.Value > 99f)
            {
                // check the remaining life points as a percentage of both teams
                float myHp = 1f * myMonsterCurrentHp / myMonsterTotalHp;
                float theirHp = 1f * enemyMonsterCurrentHp / enemyMonsterTotalHp;

                if (myHp >= theirHp)
                {
                    combatStatusEvent.Invoke(CombatStatus.WinCombat);
                }
                else
                {
                    combatStatusEvent.Invoke(CombatStatus.LoseCombat);
                }
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HandleBackButton();
        }
    }

    void HandleBackButton()
    {
        if (combatSceneProperties.specialEffectsMenuManager.loadingMenu.gameObject.activeSelf ||
            combatSceneProperties.specialEffectsMenuManager.startCombatEffectUi.gameObject.activeSelf)
        {
            return;
        }

        if (MessageDialogue.isActive)
        {
            // MessageDialogue can consume Back button
            return;
        }
        else if (!combatSceneProperties.combatMenuManager.CloseHighestMenu())
        {
            AskExitGame();
        }
    }

    void ReturnToSplashScene()
    {
        StartCoroutine(combatSceneProperties.specialEffectsMenuManager.LoadSceneAsync("Splash"));
    }

    /// <summary>
    /// Only PreStartCombat and StartCombat are handled here, and any other status is ignored.
    /// </summary>
    public void onCombatStatusUpdate(CombatStatus combatStatus)
    {
        switch (combatStatus)
        {
            case CombatStatus.PreStartCombat:
                combatSceneProperties.specialEffectsMenuManager.startCombatEffectUi.gameObject.SetActive(true);
                break;
            case CombatStatus.StartCombat:
                combatTime.SetValue(0);
                calculateAllMonsterHp();
                break;
        }
    }

    public void OnMouseDownEvent(Vector3 position, bool isNewInteraction, int touchId)
    {
        Ray ray = Camera.main.ScreenPointToRay(position);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        position = Camera.main.ScreenToWorldPoint(position);

        int count = Input.touches.Length;
        if (isNewInteraction)
        {
            if (count == 1 && hits.Length > 0)
            {
                Vector3 hitPoint = hits[0].point;
                offset = combatSceneProperties.combatWorld.transform.position - hitPoint;
                dist = (ray.origin - hitPoint).magnitude;

                combatSceneProperties.initialDragPosition = position;
                combatSceneProperties.onDragPosition = position;

                // In milliseconds, so the 0.35 s window is measured.
                long currTime = (long)(Time.time * 1000);
                // A tap at 1000 ms sets the flag false. A next tap at 1200 ms is 200 < 350, so
                // zoom toggles and the flag resets. At 1500 ms instead, the gap is 500, so that
                // tap becomes a new first tap.
                if (!doubleClickFirstClick && (currTime - combatSceneProperties.initialTapTime) < DOUBLE_CLICK_TIME_DELTA * 1000)
                {
                    // Second click of a double tap. Zoom
                    combatSceneProperties.combatWorld.ToggleZoom();
                    doubleClickFirstClick = true;
                }
                else
                {
                    doubleClickFirstClick = false;
                }

                // Stored for every single-finger touch that hits something, so the next tap is
                // measured from this one.
                combatSceneProperties.initialTapTime = currTime;
            }
        }
        else if (count == 1)
        {
            if (hits.Length > 0)
            {
                Vector3 hitPoint = hits[0].point;
                // onDragPosition only moves once the hit point is more than 0.1 units from the
                // start, ignoring small jitter.
                if ((hitPoint - combatSceneProperties.initialDragPosition).magnitude > 0.1f)
                {
                    combatSceneProperties.onDragPosition = position;
                }

                Vector3 pos = ray.GetPoint(dist) + offset;
                combatSceneProperties.combatWorld.PanObject(pos);
            }
        }
        else if (count == 2)
        {
            combatSceneProperties.hasDrag = true;

            // Zoom
            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);

            Vector2 t1PrevPos = t1.position - t1.deltaPosition;
            Vector2 t2PrevPos = t2.position - t2.deltaPosition;

            float prevMagnitude = (t1PrevPos - t2PrevPos).magnitude;
            float currentMagnitude = (t1.position - t2.position).magnitude;

            // Positive when the fingers spread. For example, a distance going from 100 to 110
            // pixels with zoomSpeed 5 passes 50.
            float difference = (currentMagnitude - prevMagnitude) * zoomSpeed;
            combatSceneProperties.combatWorld.ZoomObject(difference);

            combatSceneProperties.onDragPosition = position;
        }
    }

    public void OnMouseUpEvent(Vector3 position, bool isNewInteraction, int touchId)
    {
        combatSceneProperties.hasDrag = false;
    }

    /// <summary>
    /// Totals are the sum of Stamina over each team's monsters, and current hp starts at full.
    /// </summary>
    void calculateAllMonsterHp()
    {
        // Determine the amount of damage based on amount of hp left at 99 seconds
        myMonsterTotalHp = 0;
        foreach (KeyValuePair<long, PlayerMonsterData> entry in GameState.me.playerMonsters)
        {
            myMonsterTotalHp += entry.Value.Stamina;
        }
        myMonsterCurrentHp = myMonsterTotalHp;

        enemyMonsterTotalHp = 0;
        foreach (KeyValuePair<long, PlayerMonsterData> entry in GameState.pvpTarget.playerMonsters)
        {
            enemyMonsterTotalHp += entry.Value.Stamina;
        }
        enemyMonsterCurrentHp = enemyMonsterTotalHp;
    }

    // Called for each change to be applied. Sum up all the changes individually and send to overlay menu.
    public void OnMonsterHpChange(Monster monster, JSONNode data)
    {
        // Applies the change to the monster's team and reports the new fraction. For example, a
        // total of 1000, current 1000 and a change of -200 sends 0.8 to the overlay.
        int teamId = monster.monsterCombat.teamId;
        int change = data["change"].AsInt;
        float percent;

        if (teamId == (int)SidesCombat.MYPARTY)
        {
            myMonsterCurrentHp += change;
            percent = 1f * myMonsterCurrentHp / myMonsterTotalHp;
        }
        else
        {
            enemyMonsterCurrentHp += change;
            percent = 1f * enemyMonsterCurrentHp / enemyMonsterTotalHp;
        }

        combatSceneProperties.combatMenuManager.combatSceneOverlayMenu.updateHpPercent(teamId, percent, true);
    }
}
