// Host example: builds in code the prefabs that Unity would load from prefab files. A prefab's
// fields that hold its own parts (texts, images, buttons, child objects, the game's own components)
// get child objects; fields of asset types get the shared asset of that type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Build
{
    /// <summary>How many parts an array or list field holds, by field name.</summary>
    static readonly Dictionary<string, int> counts = new Dictionary<string, int>
    {
        { "gradeStars", 5 }, { "staticGradeStars", 5 }, { "animatingGradeStars", 5 }, { "mutationRarityImgs", 5 },
        { "swapArrows", 3 }, { "monsterResidePoints", 3 }, { "spawnPoints", 2 }, { "stars", 3 },
        { "monsterImages", 3 }, { "rarityImages", 3 }, { "particleSystems", 1 }
    };

    /// <summary>The shared assets, by type.</summary>
    public static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();

    public static T Prefab<T>(string name, bool ui = true) where T : Component
    {
        GameObject root = GameObject.NewPrefab(name, ui);
        T component = root.AddComponent<T>();
        if (IsGameType(component)) Fill(component, root, 0);
        return component;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>Fills the parts of every game component in the hierarchy that nothing set yet.</summary>
    public static void FillAll(GameObject root)
    {
        foreach (MonoBehaviour c in All(root).Where(IsGameType).ToList()) Fill(c, root, 0);
    }

    static bool IsGameType(object c) { return c.GetType().Assembly != typeof(GameObject).Assembly; }

    static IEnumerable<Component> All(GameObject go)
    {
        return go.GetComponents<Component>().Concat(go.transform.Cast<Transform>().SelectMany(t => All(t.gameObject)));
    }

    static void Fill(Component c, GameObject root, int depth)
    {
        for (Type type = c.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                Type t = f.FieldType;
                object value = f.GetValue(c);
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    if (value == null && assets.TryGetValue(t, out ScriptableObject asset)) f.SetValue(c, asset);
                    continue;
                }
                if (value is ICollection collection ? collection.Count > 0 : value != null && !(value is string)) continue;
                Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (element != null)
                {
                    if (!counts.TryGetValue(f.Name, out int n)) continue;
                    IList parts = t.IsArray ? (IList)Array.CreateInstance(element, n) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < n; i++)
                    {
                        object part = Part(element, c.gameObject, f.Name + i, root, depth);
                        if (t.IsArray) parts[i] = part; else parts.Add(part);
                    }
                    f.SetValue(c, parts);
                }
                else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    f.SetValue(c, Part(t, c.gameObject, f.Name, root, depth));
                }
            }
        }
    }

    /// <summary>One part: a child object, its transform, or a component; a game component on the owner or above it is reused.</summary>
    static object Part(Type type, GameObject owner, string name, GameObject root, int depth)
    {
        if (type == typeof(GameObject)) return Child(owner, name);
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner, name).transform;
        if (type.IsAbstract) return null;
        bool gameType = type.Assembly != typeof(GameObject).Assembly;
        if (gameType)
        {
            Component existing = null;
            for (Transform t = owner.transform; t != null && existing == null; t = t.parent) existing = t.gameObject.GetComponent(type);
            if (existing != null) return existing;
        }
        Component part = Child(owner, name).AddComponent(type);
        if (gameType && depth < 8) Fill(part, root, depth + 1);
        return part;
    }
}
