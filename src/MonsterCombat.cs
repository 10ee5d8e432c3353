/*
 * Runs one monster's combat skills in two phases. First, PrePerformSkill picks targets and queues
 * each skill effect and visual on the receiving monster, keyed by the caster. Later,
 * PerformingSkill, SpawnSkillVisualSprite and PostPerformSkill, reached through
 * MonsterAnimController, make each target apply or show what that caster queued and then pick the
 * next action. The queues, currentTargets and isPerformingSkill are the state these steps share.
 * Init must run before any of them, since it builds the queues, attributes and effect handlers.
 * Deaths flow back through onDieEvent and OnAnyMonsterDie.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

using StrongholdCombat;

public class MonsterCombat : MonoBehaviour
{
    [SerializeField]
    private CombatSceneProperties combatSceneProperties;

    [HideInInspector]
    public bool isReachEnemyCastle;
    public int teamId;

    [HideInInspector]
    public bool isPerformingSkill;
    /// <summary>
    /// Monsters hit by the skill in progress. It is emptied at each new skill and pruned by
    /// OnAnyMonsterDie.
    /// </summary>
    private HashSet<MonsterCombat> currentTargets;
    /// <summary>
    /// Effects that casters have queued on this monster, one list per caster. They are applied when
    /// that caster reaches PerformingSkill.
    /// </summary>
    private Dictionary<MonsterCombat, List<SkillEffect>> receivedSkillEffects;
    /// <summary>
    /// Visuals attached to this monster, grouped by caster and then by VisualType.
    /// </summary>
    private Dictionary<MonsterCombat, Dictionary<VisualType, List<SkillVisualInfo>>> receivedSkillVisuals;

    [HideInInspector]
    public Dictionary<AttributeType, Attribute> attributes;
    public Dictionary<SkillEffect, float> buffEndTimes;

    // Monster Components
    [Header("Monster Components")]
    public Monster monster;
    [SerializeField]
    private MonsterAttackCollider monsterAttackCollider;

    // Combat Event
    [Header("Monster Events")]
    public CombatUnityEvent onDieEvent;
    public CombatUnityEvent onMonsterHpChange;
    [SerializeField]
    private MonsterAnimController monsterAnimEventListener;


    // Graphics
    [Header("Graphics")]
    public DamagedTween damagedTween;
    public HealedTween healedTween;

    // Combat Skill Effects
    [Header("CombatSkillEffects")]
    private Dictionary<SkillEffectType, CombatSkillEffect> combatSkillEffectHandlers;
    public CombatSkillVisualUnityEvent combatSkillVisualUnityEvent;


    /// <summary>
    /// CurrentHp starts equal to Stamina. Only five effect types get a handler; any other type
    /// reaching PerformingReceivedSkillEffects is reported through GameUtil.EditorError and
    /// skipped. The attack collider is also set up here, which needs playerMonsterData from
    /// Monster.Init first.
    /// </summary>
    public void Init(int teamId)
    {
        this.teamId = teamId;

        isReachEnemyCastle = false;
        isPerformingSkill = false;

        currentTargets = new HashSet<MonsterCombat>();

        receivedSkillEffects = new Dictionary<MonsterCombat, List<SkillEffect>>();
        receivedSkillVisuals = new Dictionary<MonsterCombat, Dictionary<VisualType, List<SkillVisualInfo>>>();

        monsterAttackCollider.Init(playerMonsterData.MonsterConfig, teamId);

        attributes = new Dictionary<AttributeType, Attribute>()
        {
            { AttributeType.Attack, new Attribute(AttributeType.Attack, playerMonsterData.Attack) },
            { AttributeType.Defense, new Attribute(AttributeType.Defense, playerMonsterData.Defense) },
            { AttributeType.Stamina, new Attribute(AttributeType.Stamina, playerMonsterData.Stamina) },
            { AttributeType.CurrentHp, new Attribute(AttributeType.CurrentHp, playerMonsterData.Stamina) },
            { AttributeType.MoveSpeed, new Attribute(AttributeType.MoveSpeed, playerMonsterData.MoveSpeed) }
        };

        buffEndTimes = new Dictionary<SkillEffect, float>();

        combatSkillEffectHandlers = new Dictionary<SkillEffectType, CombatSkillEffect>()
        {
            { SkillEffectType.Dmg, new CombatSkillEffectDamage(this) },
            { SkillEffectType.Heal, new CombatSkillEffectHeal(this) },
            { SkillEffectType.Buff, new CombatSkillEffectBuff(this) },
            { SkillEffectType.Stun, new CombatSkillEffectStun(this) },
            { SkillEffectType.RemoveBuff, new CombatSkillEffectRemoveBuff(this) }
        };
    }

    public PlayerMonsterData playerMonsterData
    {
        get { return monster.playerMonsterData; }
    }

    void Update()
    {
        // Update can run before Init, and without handlers there is nothing to tick.
        if (combatSkillEffectHandlers == null)
        {
            return;
        }

        (combatSkillEffectHandlers[SkillEffectType.Buff] as CombatSkillEffectBuff).
            UpdateCombatTime(combatSceneProperties.combatWorld.combatTime.Value);
        (combatSkillEffectHandlers[SkillEffectType.Stun] as CombatSkillEffectStun).
            UpdateCombatTime(combatSceneProperties.combatWorld.combatTime.Value);
    }

    /// <summary>
    /// Starts a skill unless this monster is dead, already mid-skill or stunned. A skipped call is
    /// not retried here, but PostPerformSkill checks range again after each skill.
    /// </summary>
    public void OnEnemyInRange()
    {
        if (!IsAlive || isPerformingSkill || (combatSkillEffectHandlers[SkillEffectType.Stun] as CombatSkillEffectStun).IsStun)
        {
            return;
        }
        var randomSkillIndex = ChooseRandomSkillIndex();
        PrePerformSkill(randomSkillIndex);
    }

    /// <summary>
    /// Appends, so effects from one caster pile up in queue order until
    /// PerformingReceivedSkillEffects applies and clears them.
    /// </summary>
    private void PrePerformReceiveSkillEffect(MonsterCombat caster, SkillEffect skillEffect)
    {
        if (receivedSkillEffects.ContainsKey(caster))
        {
            receivedSkillEffects[caster].Add(skillEffect);
        }
        else
        {
            receivedSkillEffects.Add(caster, new List<SkillEffect>(){
                skillEffect
            });
        }
    }

    /// <summary>
    /// Both visual-type lists are created together the first time a caster attaches something here.
    /// The target is stored with the visual because a self-attached visual sits on the caster but
    /// still points at its target.
    /// </summary>
    private void PrePerformReceiveSkillVisual(MonsterCombat caster, MonsterCombat target, SkillVisual skillVisual)
    {
        SkillVisualInfo currentSkillVisual = new SkillVisualInfo(caster, target, skillVisual);
        if (!receivedSkillVisuals.ContainsKey(caster))
        {
            receivedSkillVisuals.Add(caster, new Dictionary<VisualType, List<SkillVisualInfo>>()
            {
                { VisualType.Sprite, new List<SkillVisualInfo>() },
                { VisualType.Particle, new List<SkillVisualInfo>() }
            });
        }
        receivedSkillVisuals[caster][skillVisual.visualType].Add(currentSkillVisual);
    }

    /// <summary>
    /// One-in-ten chance of the charge skill: a roll of 0.05 gives 1, and a roll of 0.5 gives 0.
    /// </summary>
    private int ChooseRandomSkillIndex()
    {
        float skillRandomRatio = UnityEngine.Random.Range(0f, 1f);
        int skillIndex;
        if (skillRandomRatio < 0.1f)
        {
            skillIndex = 1; //charge skill
        }
        else
        {
            skillIndex = 0; //fast skill
        }
        return skillIndex;
    }

    /// <summary>
    /// Marks this monster busy. For each effect it queues the effect on every non-null target of
    /// its type and records the target. Each visual is queued once per target, on the caster when
    /// attachOn is Self and on the target otherwise. A Self effect puts this monster in
    /// currentTargets, so it applies to itself in PerformingSkill. Ends by stopping movement and
    /// starting the skill animation.
    /// </summary>
    private void PrePerformSkill(int randomSkillIndex)
    {
        isPerformingSkill = true;
        currentTargets.Clear();

        var skill = playerMonsterData.MonsterConfig.Skill(randomSkillIndex);
        var skillEffectTargets = SelectSkillTargets(skill);

        foreach (var skillEffect in skill.skillEffects)
        {
            // Effects that share a targetType reuse the same list from SelectSkillTargets.
            foreach (var target in skillEffectTargets[skillEffect.targetType])
            {
                if (target == null)
                {
                    continue;
                }

                target.PrePerformReceiveSkillEffect(this, skillEffect);
                currentTargets.Add(target);
            }
            foreach (var skillVisual in skillEffect.skillVisuals)
            {
                foreach (var target in skillEffectTargets[skillEffect.targetType])
                {
                    if (target == null)
                    {
                        continue;
                    }

                    MonsterCombat attachmentTarget;
                    if (skillVisual.attachOn == TargetType.Self) //visual-object's attachment will attach on attacker's body OR target's body
                    {
                        attachmentTarget = this;
                    }
                    else
                    {
                        attachmentTarget = target;
                    }

                    attachmentTarget.PrePerformReceiveSkillVisual(this, target, skillVisual);
                }
            }
        }
        monster.VisualSkill(randomSkillIndex);
    }

    public void PerformingSkill()
    {
        // A caster that died or was stunned before the hit applies nothing, and what it queued is
        // dropped so its next skill does not apply it too.
        if (!IsAlive || (combatSkillEffectHandlers[SkillEffectType.Stun] as CombatSkillEffectStun).IsStun)
        {
            // The caster is included because self-attached visuals are queued on it.
            foreach (MonsterCombat target in currentTargets.Append(this))
            {
                if (target != null)
                {
                    target.receivedSkillEffects.Remove(this);
                    target.receivedSkillVisuals.Remove(this);
                }
            }
            return;
        }

        List<MonsterCombat> localCurrentTargets = currentTargets.ToList(); //current target is mutated list (removed if/when a monster die), so we need to save the mutated list locally (directly call)
        // Each target looks up its own queue by this caster, so only this caster's effects apply.
        for (int i = 0; i < localCurrentTargets.Count; i++)
        {
            if (localCurrentTargets[i] != null)
            {
                localCurrentTargets[i].PerformingReceivedSkillEffects(this);
            }
        }
    }

    /// <summary>
    /// Plays the sprite visuals attached to this caster first, then those held by each target.
    /// </summary>
    public void SpawnSkillVisualSprite()
    {
        PerformingReceivedSkillVisuals(this, VisualType.Sprite);
        List<MonsterCombat> localCurrentTargets = currentTargets.ToList(); //current target is mutated list (removed if/when a monster die), so we need to save the mutated list locally (directly call)
        for (int i = 0; i < localCurrentTargets.Count; i++)
        {
            if (localCurrentTargets[i] != null)
            {
                localCurrentTargets[i].PerformingReceivedSkillVisuals(this, VisualType.Sprite);
            }
        }
    }

    /// <summary>
    /// A dead caster keeps isPerformingSkill set and does nothing more. Otherwise it chains
    /// straight into another skill when an enemy is still in range. Failing that, it walks on if
    /// the castle is not yet reached, or stands idle at the castle.
    /// </summary>
    public void PostPerformSkill()
    {
        if (IsAlive == false)
        {
            return;
        }

        isPerformingSkill = false;
        if (monsterAttackCollider.GetEnemiesInRange(1).Count > 0)
        {
            OnEnemyInRange();
        } else if (!isReachEnemyCastle)
        {
            monster.VisualWalk();
        } else
        {
            monster.VisualIdle();
        }
    }

    private void checkSkillAudio(SkillEffect skillEffect)
    {
        switch (skillEffect.effectType)
        {
            case SkillEffectType.Dmg:
                // Integer Range excludes the upper bound, so every index in hitSoundsFx can be
                // picked.
                combatSceneProperties.playSoundFx(combatSceneProperties.hitSoundsFx[UnityEngine.Random.Range(0, combatSceneProperties.hitSoundsFx.Count())]);
                break;
            case SkillEffectType.Heal:
                combatSceneProperties.playSoundFx(combatSceneProperties.healSoundFx);
                break;
            case SkillEffectType.Buff:
                combatSceneProperties.playSoundFx(combatSceneProperties.attackBuffSoundFx);
                break;
            case SkillEffectType.Stun:
            case SkillEffectType.Confuse:
            case SkillEffectType.Poison:
            case SkillEffectType.RemoveBuff:
                combatSceneProperties.playSoundFx(combatSceneProperties.statusEffectSoundFx);
                break;
            case SkillEffectType.RemoveStatusEffect:
                combatSceneProperties.playSoundFx(combatSceneProperties.defenseBuffSoundFx);
                break;
        }
    }

    /// <summary>
    /// HP is read before the early return so the change can be measured afterwards. Particle
    /// visuals from this caster play first, then each queued effect plays its sound and applies. A
    /// drop from 100 to 70 HP sends change -30 through onMonsterHpChange; unchanged HP sends
    /// nothing.
    /// </summary>
    public void PerformingReceivedSkillEffects(MonsterCombat caster)
    {
        var currentHpStatsBefore = attributes[AttributeType.CurrentHp].value;
        if (!receivedSkillEffects.ContainsKey(caster) || !IsAlive)
        {
            return;
        }

        PerformingReceivedSkillVisuals(caster, VisualType.Particle);
        foreach (var receivedSkillEffect in receivedSkillEffects[caster])
        {
            if (combatSkillEffectHandlers.ContainsKey(receivedSkillEffect.effectType))
            {
                checkSkillAudio(receivedSkillEffect);
                combatSkillEffectHandlers[receivedSkillEffect.effectType].Apply(caster, receivedSkillEffect);
            }
            else
            {
               GameUtil.EditorError(receivedSkillEffect.effectType + " not handled yet");
            }
        }
        var currentHpStatsAfter = attributes[AttributeType.CurrentHp].value;
        if (currentHpStatsAfter != currentHpStatsBefore)
        {
            var jsonData = new JSONClass();
            jsonData["change"].AsInt = currentHpStatsAfter - currentHpStatsBefore;
            onMonsterHpChange.Invoke(monster, jsonData);
        }
        // On death the event listener, body collider and attack collider are turned off, then
        // onDieEvent is raised before the death animation starts.
        if (!IsAlive)
        {
            this.GetComponent<CombatEventListener>().enabled = false;
            monster.monsterCollider.enabled = false;
            monsterAttackCollider.gameObject.SetActive(false);
            onDieEvent.Invoke(monster, null);
            PlayVisualDie();
        }
        // Clearing keeps the caster's key but stops these effects from applying again on a later
        // call.
        receivedSkillEffects[caster].Clear();
    }

    /// <summary>
    /// Skips the death animation while a with-body skill hides the sprite;
    /// AnimationSkillPerformedWithBody calls this again after showing it.
    /// </summary>
    public void PlayVisualDie()
    {
        if (monster.currentSpriteRenderer.enabled)
        {
            monster.VisualDie();
        }
    }

    public void PerformingReceivedSkillVisuals(MonsterCombat caster, VisualType visualType)
    {
        if (!receivedSkillVisuals.ContainsKey(caster) || !receivedSkillVisuals[caster].ContainsKey(visualType))
        {
            return;
        }

        foreach (var receivedVisual in receivedSkillVisuals[caster][visualType])
        {
            // this is the monster holding the visual, which for self-attached visuals is the
            // caster.
            combatSkillVisualUnityEvent.Invoke(receivedVisual.skillVisual, this, receivedVisual.caster, receivedVisual.target);
        }
        // Cleared after firing, so each queued visual shows once.
        receivedSkillVisuals[caster][visualType].Clear();
    }

    public void OnAnyMonsterDie(Monster deadMonster, JSONNode data)
    {
        // Removing from the HashSet does nothing when the dead monster was not a target.
        currentTargets.Remove(deadMonster.monsterCombat);
    }

    /// <summary>
    /// Destroys this whole object 2 seconds later, through a coroutine on this object.
    /// </summary>
    public void PreDespawn()
    {
        StartCoroutine(OnDespawn());
    }

    IEnumerator OnDespawn()
    {
        yield return new WaitForSeconds(2);
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Stops the monster. From now on PostPerformSkill idles instead of walking.
    /// </summary>
    public void OnReachEnemyCastle()
    {
        isReachEnemyCastle = true;
        monster.VisualIdle();
    }

    /// <summary>
    /// Builds one target list per target type, using the targetCount of the first effect of that
    /// type. For example, effects Enemy x2 then Enemy x1 both hit the same two enemies. Types other
    /// than Enemy, Self and Ally get no entry.
    /// </summary>
    private Dictionary<TargetType, List<MonsterCombat>> SelectSkillTargets(SkillConfig skill)
    {
        Dictionary<TargetType, List<MonsterCombat>> selectedTargets = new Dictionary<TargetType, List<MonsterCombat>>();

        foreach (SkillEffect skillEffect in skill.skillEffects)
        {
            if (!selectedTargets.ContainsKey(skillEffect.targetType))
            {
                switch (skillEffect.targetType)
                {
                    case TargetType.Enemy:
                        selectedTargets.Add(skillEffect.targetType, SelectEnemies(skillEffect.targetCount));
                        break;
                    case TargetType.Self:
                        selectedTargets.Add(skillEffect.targetType, new List<MonsterCombat>()
                    {
                        this
                    });
                        break;
                    case TargetType.Ally:
                        selectedTargets.Add(skillEffect.targetType, SelectAllies(skillEffect.targetCount));
                        break;
                    default:
                        GameUtil.EditorLog(skillEffect.targetType + " not handled yet");
                        break;
                }
            }
        }

        return selectedTargets;
    }

    /// <summary>
    /// Prefers enemies in the attack zone, then fills up with random opponents from the other
    /// roster, without repeats. For example, count 3 with one enemy in range and five opponents:
    /// the in-range id is dropped from the keys, and min(3 - 1, 4) = 2 more are drawn.
    /// </summary>
    private List<MonsterCombat> SelectEnemies(int skillEffectTargetCount)
    {
        // TEAM_PLAYER draws from enemyMonstersInCombat; any other team draws from
        // myMonstersInCombat.
        Dictionary<long, Monster> enemyMonsters = teamId == (int)Team.TEAM_PLAYER ? combatSceneProperties.combatWorld.enemyMonstersInCombat : combatSceneProperties.combatWorld.myMonstersInCombat;
        List<long> enemyMonstersKeyList = new List<long>(enemyMonsters.Keys);
        List<MonsterCombat> skillEffectTargets = new List<MonsterCombat>();
        skillEffectTargets.AddRange(monsterAttackCollider.GetEnemiesInRange(skillEffectTargetCount));

        // No random fill happens when the zone already meets the count or holds as many as the
        // whole roster.
        if (skillEffectTargets.Count < skillEffectTargetCount && skillEffectTargets.Count < enemyMonsters.Count)
        {
            for (var i = 0; i < skillEffectTargets.Count; i++)
            {
                enemyMonstersKeyList.Remove(skillEffectTargets[i].playerMonsterData.id);
            }

            skillEffectTargetCount = Mathf.Min(skillEffectTargetCount - skillEffectTargets.Count, enemyMonstersKeyList.Count);
            for (var i = 0; i < skillEffectTargetCount; i++)
            {
                var randomMonsterEnemyIndex = UnityEngine.Random.Range(0, enemyMonstersKeyList.Count);
                var randomMonsterEnemyKey = enemyMonstersKeyList[randomMonsterEnemyIndex];
                MonsterCombat targetMonsterCombat = enemyMonsters[randomMonsterEnemyKey].monsterCombat;

                skillEffectTargets.Add(targetMonsterCombat);
                enemyMonstersKeyList.RemoveAt(randomMonsterEnemyIndex);
            }
        }

        return skillEffectTargets;
    }

    /// <summary>
    /// Draws up to skillEffectTargetCount random monsters from this team's roster, without repeats
    /// and capped at the roster size. Range is not considered.
    /// </summary>
    private List<MonsterCombat> SelectAllies(int skillEffectTargetCount)
    {
        Dictionary<long, Monster> myMonsters = teamId == (int)Team.TEAM_PLAYER ? combatSceneProperties.combatWorld.myMonstersInCombat : combatSceneProperties.combatWorld.enemyMonstersInCombat;
        List<long> myMonstersKeyList = new List<long>(myMonsters.Keys);
        List<MonsterCombat> skillEffectTargets = new List<MonsterCombat>();

        skillEffectTargetCount = Mathf.Min(skillEffectTargetCount, myMonsters.Count);
        for (var i = 0; i < skillEffectTargetCount; i++)
        {
            var randomMonsterMyIndex = UnityEngine.Random.Range(0, myMonstersKeyList.Count);
            var randomMonsterMyKey = myMonstersKeyList[randomMonsterMyIndex];
            MonsterCombat targetMonsterCombat = myMonsters[randomMonsterMyKey].monsterCombat;

            skillEffectTargets.Add(targetMonsterCombat);
            myMonstersKeyList.RemoveAt(randomMonsterMyIndex);
        }

        return skillEffectTargets;
    }

    /// <summary>
    /// HP of exactly 0 counts as dead.
    /// </summary>
    public bool IsAlive
    {
        get
        {
            return attributes[AttributeType.CurrentHp].value > 0;
        }
    }
}
