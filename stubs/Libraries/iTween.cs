// Replacement for the iTween library (not the original): ValueTo and MoveTo tweens stepped by the
// player loop; onupdate and oncomplete are called by name on the GameObject, private methods too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween
{
    public enum EaseType { linear }

    class Tween
    {
        public GameObject target;
        public string name;
        public float duration, elapsed;
        public Action<float> apply;
        public string onComplete;
    }

    static readonly List<Tween> tweens = new List<Tween>();

    static iTween() { PlayerLoop.frameSteps.Add(StepAll); }

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        // An odd final argument is dropped here, while iTween logs an error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2) hash[((string)args[i]).ToLowerInvariant()] = args[i + 1];
        return hash;
    }

    static float Number(object value) { return Convert.ToSingle(value); }

    static float Duration(Hashtable args, float distance)
    {
        if (args.ContainsKey("time")) return Number(args["time"]);
        return args.ContainsKey("speed") ? distance / Number(args["speed"]) : 1;
    }

    /// <summary>Tweens a number from "from" to "to", handing each step to the "onupdate" method.</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        float from = Number(args["from"]), to = Number(args["to"]);
        bool whole = args["from"] is int && args["to"] is int;
        string onUpdate = (string)args["onupdate"];
        Add(target, args, Duration(args, Math.Abs(to - from)), t =>
        {
            float value = from + (to - from) * t;
            if (onUpdate != null) target.SendMessage(onUpdate, whole ? (object)Mathf.RoundToInt(value) : value);
        });
    }

    /// <summary>Moves the GameObject to "position" (or "localPosition"), in local space with "islocal".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
        Vector3 end = (Vector3)(args["position"] ?? args["localposition"]);
        Vector3 start = local ? target.transform.localPosition : target.transform.position;
        Add(target, args, Duration(args, (end - start).magnitude), t =>
        {
            Vector3 p = Vector3.Lerp(start, end, t);
            if (local) target.transform.localPosition = p; else target.transform.position = p;
        });
    }

    /// <summary>
    /// Easing, delay and callback-target arguments are ignored, so every tween is linear, whereas
    /// iTween eases with easeOutExpo by default.
    /// </summary>
    static void Add(GameObject target, Hashtable args, float duration, Action<float> apply)
    {
        tweens.Add(new Tween { target = target, name = (string)args["name"], duration = duration, apply = apply, onComplete = (string)args["oncomplete"] });
    }

    public static void Stop(GameObject target) { tweens.RemoveAll(t => t.target == target); }

    public static void StopByName(GameObject target, string name) { tweens.RemoveAll(t => t.target == target && t.name == name); }

    static void StepAll()
    {
        tweens.RemoveAll(t => t.target == null);
        foreach (Tween tween in tweens.Where(t => t.target.activeInHierarchy).ToList())
        {
            tween.elapsed += Time.deltaTime;
            float progress = tween.duration <= 0 ? 1 : Mathf.Clamp01(tween.elapsed / tween.duration);
            tween.apply(progress);
            if (progress < 1) continue;
            tweens.Remove(tween);
            if (tween.onComplete != null) tween.target.SendMessage(tween.onComplete);
        }
    }
}
