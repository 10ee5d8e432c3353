/*
 * Skill visuals that are activated on spawn and deactivated on completion, raising
 * despawnSkillVisualEvent with their transform as they finish. The particle variant runs for as
 * long as its longest particle system and then completes. The sprite variant is a projectile
 * driven by animator triggers and iTween moves. It travels toward the target, applies the caster's
 * effects there through PerformingReceivedSkillEffects, returns, and ends through
 * OnCompletePerformWithBody, with a 15-second fallback if the chain stalls.
 */
using UnityEngine;
using Models;
using System.Collections.Generic;

public class CombatSkillVisual : MonoBehaviour {
    public SkillVisual skillVisual;
	public TransformUnityEvent despawnSkillVisualEvent;

	/// <summary>
	/// Set by Spawn; the sprite variant checks them for null before its steps and falls back to
	/// completing the visual.
	/// </summary>
	protected MonsterCombat caster, target;

    public virtual void Init(SkillVisual skillVisual) {
        this.skillVisual = skillVisual;
    }

    public virtual void Spawn(MonsterCombat attachOn, MonsterCombat caster, MonsterCombat target) {
        this.caster = caster;
        this.target = target;
        gameObject.SetActive(true);
    }

    public virtual void OnComplete() {
		despawnSkillVisualEvent.Invoke (transform);
        gameObject.SetActive(false);
    }
}

public class CombatSkillVisualParticle : CombatSkillVisual {
    public List<ParticleSystem> particleSystems;
    float effectDuration;

    public override void Init(SkillVisual skillVisual)
    {
        this.skillVisual = skillVisual;
        effectDuration = 0;
        // The effect's lifetime is the longest main duration among its particle systems; an empty
        // list leaves it at 0, so OnComplete is scheduled at once.
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            if (particleSystem.main.duration > effectDuration)
            {
                effectDuration = particleSystem.main.duration;
            }
        }
    }

    public override void Spawn(MonsterCombat attachOn, MonsterCombat caster, MonsterCombat target)
    {
        base.Spawn(attachOn, caster, target);
        transform.position = attachOn.monster.Center;
        // Invoke finds the method by name, so renaming OnComplete would silently stop the despawn.
        Invoke("OnComplete", effectDuration);
    }
}

public class CombatSkillVisualSprite : CombatSkillVisual {
    public const float TRAVEL_SPEED = 50;
    Animator skillVisualAnimator;

    public override void Init(SkillVisual skillVisual)
    {
        base.Init(skillVisual);
        skillVisualAnimator = GetComponent<Animator>();
    }

    public override void Spawn(MonsterCombat attachOn, MonsterCombat caster, MonsterCombat target)
    {
        base.Spawn(attachOn, caster, target);
        Transform spriteRendererTransform = attachOn.monster.currentSpriteRenderer.transform;
        transform.position = spriteRendererTransform.position;
        GetComponent<Animator>().Play(string.Empty, 0, 0.12f);
        // Scale combines the monster's and its sprite renderer's scales; a flipped monster (x -1)
        // with renderer scale 2 yields x -2, so the visual mirrors the same way.
        transform.localScale = new Vector3(attachOn.transform.localScale.x * spriteRendererTransform.localScale.x, attachOn.transform.localScale.y * spriteRendererTransform.localScale.y, 1);
    }

    public void OnFinishLaunch()
    {
        if (skillVisualAnimator == null || caster == null || target == null)
        {
            OnCompletePerformWithBody();
            return;
        }
        skillVisualAnimator.SetTrigger("travel");
        // The projectile stops 3 units short of the target along the caster's facing; with target
        // x 10 and direction 1 it aims at x 7, keeping its own height.
        Vector3 targetPosition = new Vector3(target.transform.localPosition.x - 3 * caster.monster.CurrentDirection, transform.localPosition.y, 0);
        iTween.MoveTo(gameObject, iTween.Hash("position", targetPosition, "speed", TRAVEL_SPEED, "easeType", iTween.EaseType.linear,
            "islocal", true, "oncomplete", "OnReachedTarget"));
        // Fallback completion in case the animation chain never finishes;
        // OnCompletePerformWithBody cancels it.
        Invoke("OnCompletePerformWithBody", 15);
    }

    void OnReachedTarget()
    {
        skillVisualAnimator.SetTrigger("reach");
    }

    void PerformSkillOnTarget()
    {
        if (target == null || caster == null)
        {
            OnCompletePerformWithBody();
            return;
        }
        target.PerformingReceivedSkillEffects(caster);
    }

    void ReturnTravelToCaster()
    {
        if (caster == null)
        {
            OnCompletePerformWithBody();
            return;
        }
        skillVisualAnimator.SetTrigger("return_travel");
        iTween.MoveTo(gameObject, iTween.Hash("localPosition", caster.transform.localPosition, "speed", TRAVEL_SPEED, "easeType", iTween.EaseType.linear, "islocal", true, "oncomplete", "OnReturnReachedCaster"));
    }

    void OnReturnReachedCaster()
    {
        skillVisualAnimator.SetTrigger("return_reach");
    }

    void OnCompletePerformWithBody() {
        // Cancelling first keeps the 15-second fallback from completing the visual a second time.
        CancelInvoke("OnCompletePerformWithBody");
        if (caster != null)
        {
            caster.monster.monsterAnimController.AnimationSkillPerformedWithBody();
        }
        OnComplete();
    }
}
