/*
 * Keeps idle skill-effect objects in per-SkillVisual lists so repeated casts reuse instances
 * instead of loading and instantiating each time. SpawnSkillVisual takes an idle instance, or
 * creates one from the prefab path under Resources, then spawns it on the given monsters.
 * DespawnSkillVisual puts an instance back into its list. The lists hold only idle instances;
 * instances in use are not tracked.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillVisualInfo {
	public MonsterCombat caster;
	public MonsterCombat target;
	public SkillVisual skillVisual;
	
	public SkillVisualInfo(MonsterCombat caster, MonsterCombat target, SkillVisual skillVisual) {
		this.caster = caster;
		this.target = target;
		this.skillVisual = skillVisual;
	}
}

public class CombatSkillVisualManager : MonoBehaviour {
	
	public CombatSceneProperties sceneProperties;

	public Dictionary<SkillVisual, List<CombatSkillVisual>> combatSkillVisuals;
	
	void Start() {
		// The dictionary is created in Start, so a spawn before Start has run would meet a null
		// dictionary.
		combatSkillVisuals = new Dictionary<SkillVisual, List<CombatSkillVisual>>();
	}
	
	public void SpawnSkillVisual(SkillVisual skillVisual, MonsterCombat attachOn, MonsterCombat caster, MonsterCombat target) {
		
		if (!combatSkillVisuals.ContainsKey(skillVisual)) {
			combatSkillVisuals.Add(skillVisual, new List<CombatSkillVisual>());
		}
		
		CombatSkillVisual combatSkillVisual;
		// An empty list means no idle instance exists, so one is loaded from prefabUrl and created
		// under the combat world.
		if (combatSkillVisuals[skillVisual].Count == 0) {
			combatSkillVisual = Instantiate(Resources.Load<CombatSkillVisual>(skillVisual.prefabUrl), sceneProperties.combatWorld.transform);
			combatSkillVisual.Init(skillVisual);
		} else {
			combatSkillVisual = combatSkillVisuals[skillVisual][0];
			combatSkillVisuals[skillVisual].RemoveAt(0);
		}
		
		combatSkillVisual.Spawn(attachOn, caster, target);
	}
	
	public void DespawnSkillVisual(Transform combatSkillVisualTransform) {
		CombatSkillVisual combatSkillVisual = combatSkillVisualTransform.GetComponent<CombatSkillVisual>();
		// The transform must carry a CombatSkillVisual whose skillVisual already has a list, which
		// holds for any instance made by SpawnSkillVisual. Despawning the same instance twice adds
		// it to the list twice.
		combatSkillVisuals[combatSkillVisual.skillVisual].Add(combatSkillVisual);
	}
}
