/*
 * Loads skill definitions from a JSON array into a static dictionary keyed by id, replacing any
 * earlier set. A repeated id makes Add throw.
 */
using System.Collections.Generic;
using SimpleJSON;

public class SkillCollection
{
    public static Dictionary<int, SkillConfig> skillConfigs;

    public static void LoadData(JSONArray jsonArray)
    {
        skillConfigs = new Dictionary<int, SkillConfig>();
        foreach (JSONNode childNode in jsonArray)
        {
            SkillConfig skillConfig = new SkillConfig(childNode);
            skillConfigs.Add(skillConfig.id, skillConfig);
        }
    }
}
