/*
 * Drives one monster's body in two modes: wandering in a cave and fighting in combat. Init or
 * InitForCombat sets up the sprite, collider, facing and rarity circle, and InitForCombat also
 * runs monsterCombat.Init and reads its MoveSpeed to set move speed and animation rate. The Visual
 * methods and Flip only change currentVelocity and animator parameters. Update then adds
 * currentVelocity to the local position every frame. MonsterAnimController wraps the Animator and
 * forwards its Animation methods to the monster's MonsterCombat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Monster : MonoBehaviour
{
    [HideInInspector]
    public PlayerMonsterData playerMonsterData;

    /// <summary>
    /// Distance moved per frame while walking. It is 0.0025 outside combat and is set from
    /// MoveSpeed in InitForCombat.
    /// </summary>
    private float moveVelocity;
    public Coroutine randomMovementCoroutine;

    [Header("Monster Components")]
    public MonsterCombat monsterCombat;
    public MonsterAnimController monsterAnimController;

    [Header("Graphics")]
    [SerializeField]
    public SpriteRenderer currentSpriteRenderer;
    /// <summary>
    /// Always +1 or -1. SetMovement multiplies moveVelocity by it, and every Flip changes its sign.
    /// </summary>
    private int currentDirection;
    //keep info sprite's original position, since different monster has different sprite sizes and offsets

    private Vector3 originalSpriteRendererPosition;

    [Header("Physics")]
    [SerializeField]
    public BoxCollider2D monsterCollider;
    [SerializeField]
    public BoxCollider2D attackCollider;
    /// <summary>
    /// Per-frame offset added in Update. Zero means idle, and both Flip and the wander loop test
    /// for that.
    /// </summary>
    private Vector3 currentVelocity;

    [Header("Rarity Aura")]
    [SerializeField]
    GameObject rarityCircleHolder;
    [SerializeField]
    GameObject uncommonParticle;
    [SerializeField]
    GameObject rareParticle;
    [SerializeField]
    GameObject epicParticle;
    [SerializeField]
    GameObject legendaryParticle;

    /// <summary>
    /// Captures the sprite's authored local position before UpdateMonsterId, which resets the
    /// sprite to it. Then it mirrors the x scale to match the starting direction. The attack
    /// collider stays off until InitForCombat turns it on.
    /// </summary>
    public void Init(PlayerMonsterData playerMonsterData, bool isCombat = false)
    {
        this.playerMonsterData = playerMonsterData;

        originalSpriteRendererPosition = currentSpriteRenderer.transform.localPosition;
        currentDirection = 1; //always starts from left
        transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);

        UpdateMonsterId(playerMonsterData, isCombat);
        // Default wander speed; InitForCombat overwrites it after this call returns.
        moveVelocity = 0.0025f;
        MonsterConfig monsterConfig = playerMonsterData.MonsterConfig;
        monsterCollider.size = monsterConfig.colSize;
        attackCollider.enabled = false;

        currentVelocity = Vector3.zero;
        monsterAnimController.Init();
    }

    /// <summary>
    /// The order matters. The x5 scale comes before Init, so Init's mirror and the rarity circle,
    /// which uses lossyScale, see the combat size. Init must set playerMonsterData before
    /// monsterCombat.Init reads it. The MoveSpeed attribute exists only after monsterCombat.Init.
    /// For example, MoveSpeed 50 gives 0.05 units per frame and an animator speed of 1 + 0.5 * 0.5
    /// = 1.25.
    /// </summary>
    public void InitForCombat(PlayerMonsterData playerMonsterData, int teamId)
    {
        transform.localScale = transform.localScale * 5;
        Init(playerMonsterData, true);
        monsterCombat.Init(teamId);
        moveVelocity = monsterCombat.attributes[AttributeType.MoveSpeed].value * 0.001f;
        monsterAnimController.setMonsterCombatAnimationSpeed(monsterCombat.attributes[AttributeType.MoveSpeed].value);
        attackCollider.enabled = true;
        // Puts the body on its team's physics layer, looked up by teamId.
        gameObject.layer = LayerMask.NameToLayer(Constants.MONSTER_TEAM_LAYERS[teamId]);
    }

    /// <summary>
    /// Starts with a random facing and a random state, since Range(0, 2) yields 0 or 1, then hands
    /// over to the loop.
    /// </summary>
    public void InitRandomMovement()
    {
        RandomFlip();

        int monsterRandomState = UnityEngine.Random.Range(0, 2); //0 = idle, 1 = walk
        if (monsterRandomState == 0)
            VisualIdle();
        else
            VisualWalk();

        randomMovementCoroutine = StartCoroutine(RandomMovementCoroutine());
    }

    /// <summary>
    /// Alternates idle and walking forever. An idle spell lasts 2 to 5 seconds and ends with a
    /// coin-flip turn and a walk. A walk lasts 6 to 12 seconds and ends in idle.
    /// </summary>
    IEnumerator RandomMovementCoroutine()
    {
        while (true)
        {
            // Read once before the wait; this one value picks both the wait length and what
            // happens after it.
            var isIdle = currentVelocity == Vector3.zero;

            var randomSeconds = isIdle ?
                UnityEngine.Random.Range(2f, 5f) :
                UnityEngine.Random.Range(6f, 12f);
            yield return new WaitForSeconds(randomSeconds);

            if (isIdle)
            {
                RandomFlip();
                VisualWalk();
            }
            else
            {
                VisualIdle();
            }
        }
    }

    /// <summary>
    /// Turns around with a one-in-two chance.
    /// </summary>
    private void RandomFlip()
    {
        int doFlip = UnityEngine.Random.Range(0, 2);
        if (doFlip == 0)
        {
            Flip();
        }
    }

    /// <summary>
    /// Resets the sprite and body collider to their base offsets first, so repeated calls do not
    /// stack the air shift. For AIR_RANGE monsters both drop by 0.4, so a collider offset y of 1.0
    /// becomes 0.6. The rarity circle is placed at the collider's world height, scaled by
    /// lossyScale. It is sized to twice colSize.x on both axes and left hidden.
    /// </summary>
    public void UpdateMonsterId(PlayerMonsterData monsterData, bool isCombat)
    {
        monsterAnimController.UpdateMonsterId(monsterData.monsterId);
        
        currentSpriteRenderer.transform.localPosition = originalSpriteRendererPosition;
        monsterCollider.offset = monsterData.MonsterConfig.colOffset;

        if (monsterData.MonsterConfig.monsterType == MonsterType.AIR_RANGE)
        {
            var addedPositionOffset = 0.4f;
            currentSpriteRenderer.transform.localPosition = new Vector3(currentSpriteRenderer.transform.localPosition.x, currentSpriteRenderer.transform.localPosition.y - addedPositionOffset, currentSpriteRenderer.transform.localPosition.z);
            monsterCollider.offset = new Vector2(monsterCollider.offset.x, monsterCollider.offset.y - addedPositionOffset);

            var circleRarityPos = new Vector3(transform.position.x, transform.position.y + monsterCollider.offset.y * transform.lossyScale.y, transform.position.z);
            rarityCircleHolder.transform.position = circleRarityPos;
        }
        else
        {
            var circleRarityPos = new Vector3(transform.position.x, transform.position.y + monsterCollider.offset.y * transform.lossyScale.y, transform.position.z);
            rarityCircleHolder.transform.position = circleRarityPos;
        }
        var circleSize = new Vector2(monsterData.MonsterConfig.colSize.x, monsterData.MonsterConfig.colSize.x) * 2;
        rarityCircleHolder.transform.localScale = circleSize;
        rarityCircleHolder.SetActive(false);
    }

    private void resetMonsterParticles(PlayerMonsterData monsterData)
    {
        uncommonParticle.gameObject.SetActive(false);
        rareParticle.gameObject.SetActive(false);
        epicParticle.gameObject.SetActive(false);
        legendaryParticle.gameObject.SetActive(false);
        switch (monsterData.rarity)
        {
            case 2:
                uncommonParticle.gameObject.SetActive(true);
                break;
            case 3:
                rareParticle.gameObject.SetActive(true);
                break;
            case 4:
                epicParticle.gameObject.SetActive(true);
                break;
            case 5:
                legendaryParticle.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Touching a trigger tagged CaveBorder turns the monster back.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "CaveBorder":
                Flip();
                break;
        }
    }

    public int CurrentDirection
    {
        get { return currentDirection; }
    }

    /// <summary>
    /// Reverses the facing. A moving monster gets its velocity recomputed with the new sign. An
    /// idle one keeps zero velocity.
    /// </summary>
    public void Flip()
    {
        GameUtil.FlipObject(transform);
        currentDirection *= -1;
        if (currentVelocity != Vector3.zero)
        {
            SetMovement(true);
        }
    }

    public void VisualWalk()
    {
        SetMovement(true);
        monsterAnimController.AnimateWalk();
    }

    public void VisualIdle()
    {
        SetMovement(false);
        monsterAnimController.AnimateIdle();
    }

    public void VisualCancelSkill()
    {
        monsterAnimController.AnimateCancelSkill();
    }

    /// <summary>
    /// Stops movement. skillIndex 0 plays the fast skill, and any other value plays the charge
    /// skill.
    /// </summary>
    public void VisualSkill(int skillIndex)
    {
        SetMovement(false);

        if (skillIndex == 0)
        {
            monsterAnimController.AnimateFastSkill();
        } else
        {
            monsterAnimController.AnimateChargeSkill();
        }
    }

    public void VisualChargeSkill()
    {
        SetMovement(false);
        monsterAnimController.AnimateChargeSkill();
    }

    public void VisualDie()
    {
        SetMovement(false);
        monsterAnimController.AnimateDie();
    }

    /// <summary>
    /// Walking velocity is on x only. moveVelocity 0.0025 with direction -1 gives (-0.0025, 0, 0).
    /// </summary>
    private void SetMovement(bool isMove)
    {
        if (isMove)
        {
            currentVelocity = new Vector3(moveVelocity * currentDirection, 0, 0);
        }
        else
        {
            currentVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// The collider offset carried into world space, so it follows the monster's position, scale
    /// and flip.
    /// </summary>
    public Vector3 Center
    {
        get { return transform.TransformPoint(monsterCollider.offset); }
    }

	// Update is called once per frame
	void Update ()
    {
        // A fixed step per frame in parent space; it is not scaled by frame time.
        transform.localPosition += currentVelocity;
    }
}
/// <summary>
/// Each Animation callback below does nothing when no monster is assigned.
/// </summary>
public class MonsterAnimController : MonoBehaviour
{
    [Header("Monster Components")]
    [SerializeField]
    private Monster monster;

    [Header("Graphics")]
    [SerializeField]
    private Animator monsterAnimator;

    public void Init()
    {
        monsterAnimator.SetFloat("offset_cycle", UnityEngine.Random.Range(0, 1f)); //random cycle offset
    }

    /// <summary>
    /// Speed rises by 0.5 for every 100 of MoveSpeed: 0 gives 1 and 100 gives 1.5, while a negative
    /// stat drops it below 1.
    /// </summary>
    public void setMonsterCombatAnimationSpeed(float monsterSpeedStats)
    {
        monsterAnimator.speed = 1 + ((monsterSpeedStats / 100) * 0.5f);
    }

    public void UpdateMonsterId(int monsterId)
    {
        monsterAnimator.SetInteger("monster_id", monsterId);
    }

    public void AnimateWalk()
    {
        monsterAnimator.SetBool("walk", true);
    }

    public void AnimateIdle()
    {
        monsterAnimator.SetBool("walk", false);
    }

    public void AnimateFastSkill()
    {
        monsterAnimator.SetTrigger("fast_skill");
    }

    public void AnimateChargeSkill()
    {
        monsterAnimator.SetTrigger("charge_skill");
    }

    public void AnimateDie()
    {
        monsterAnimator.SetBool("death", true);
    }

    /// <summary>
    /// Restarts the current layer-0 state at 96% of its length, so it ends almost at once instead
    /// of playing out.
    /// </summary>
    public void AnimateCancelSkill()
    {
        var animatorState = monsterAnimator.GetCurrentAnimatorStateInfo(0);
        var currentState = animatorState.fullPathHash;
        monsterAnimator.Play(currentState, 0, 0.96f);
    }

    public void AnimationDieComplete()
    {
        if (monster != null)
            monster.monsterCombat.PreDespawn();
    }

    public void AnimationSkillLanded()
    {
        if (monster != null)
            monster.monsterCombat.PerformingSkill();
    }

    public void AnimationSkillPerformed()
    {
        if (monster != null)
            monster.monsterCombat.PostPerformSkill();
    }

    public void AnimationSpawnSkillVisual()
    {
        if (monster != null)
            monster.monsterCombat.SpawnSkillVisualSprite();
    }

    /// <summary>
    /// Shows the skill visual and hides the body sprite; AnimationSkillPerformedWithBody shows the
    /// sprite again.
    /// </summary>
    public void AnimationSpawnSkillVisualWithBody()
    {
        if (monster != null)
        {
            monster.monsterCombat.SpawnSkillVisualSprite();
            monster.currentSpriteRenderer.enabled = false;
        }
    }

    public void AnimationSkillPerformedWithBody()
    {
        if (monster != null)
        {
            // The sprite is re-enabled before the alive check because PlayVisualDie plays the
            // death animation only while the sprite is enabled.
            monster.currentSpriteRenderer.enabled = true;
            if (monster.monsterCombat.IsAlive)
            {
                monster.monsterCombat.PostPerformSkill();
            }
            else
            {
                monster.monsterCombat.PlayVisualDie(); // a monster that died meanwhile is checked here, since its HP was updated here
            }
        }
    }
}
