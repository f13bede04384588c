// Stand-in for iTween (the game's modified copy, where MoveTo and MoveAdd return the component):
// hashtable-driven tweens of position, rotation, scale, a shake and a value callback, run in
// scaled time after "delay"; the component destroys itself when done.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInQuad,
        easeOutQuad,
        easeInQuart,
        easeOutQuart,
        easeInExpo,
        easeOutExpo,
        easeInBack,
        easeOutBack,
        easeOutElastic,
        easeOutBounce,
        easeInOutBounce,
    }

    enum Kind
    {
        Move,
        Rotate,
        Scale,
        Shake,
        Value,
    }

    Kind kind;
    Hashtable args;
    bool isLocal, isAdd, hasStart, begun, stopped;
    float time = 1f, delayLeft, elapsed;
    EaseType ease = EaseType.easeOutExpo;
    Vector3 start, end, last;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        // An odd last argument is dropped here, unlike iTween, which logs an error and returns
        // null.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static iTween MoveTo(GameObject target, Hashtable args) { return Launch(target, args, Kind.Move, false, false); }
    public static iTween MoveFrom(GameObject target, Hashtable args) { return Launch(target, args, Kind.Move, false, true); }
    public static iTween MoveAdd(GameObject target, Hashtable args) { return Launch(target, args, Kind.Move, true, false); }
    public static iTween RotateTo(GameObject target, Hashtable args) { return Launch(target, args, Kind.Rotate, false, false); }
    public static iTween RotateFrom(GameObject target, Hashtable args) { return Launch(target, args, Kind.Rotate, false, true); }
    public static iTween RotateAdd(GameObject target, Hashtable args) { return Launch(target, args, Kind.Rotate, true, false); }
    public static iTween ScaleTo(GameObject target, Hashtable args) { return Launch(target, args, Kind.Scale, false, false); }
    public static iTween ScaleFrom(GameObject target, Hashtable args) { return Launch(target, args, Kind.Scale, false, true); }
    public static iTween ShakePosition(GameObject target, Hashtable args) { return Launch(target, args, Kind.Shake, false, false); }
    public static iTween ValueTo(GameObject target, Hashtable args) { return Launch(target, args, Kind.Value, false, false); }

    // Ends every tween on the object at once.
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Finish();
        }
    }

    static iTween Launch(GameObject target, Hashtable raw, Kind kind, bool isAdd, bool isFrom)
    {
        // Keys in any case, numbers of any kind.
        Hashtable args = new Hashtable();
        foreach (DictionaryEntry e in raw)
        {
            object v = e.Value;
            if (v is int || v is double || v is long)
            {
                v = Convert.ToSingle(v);
            }
            args[e.Key.ToString().ToLowerInvariant()] = v;
        }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.isAdd = isAdd;
        tween.isLocal = args["islocal"] is bool local && local;
        // Only time sets the duration here; speed is ignored, unlike iTween, which can derive the
        // duration from a speed.
        tween.time = args["time"] is float t ? t : 1f;
        tween.delayLeft = args["delay"] is float d ? d : 0f;
        // Only the easing names in this enum are known; any other name iTween accepts, such as
        // easeInOutSine, fails to parse and silently leaves easeOutExpo.
        if (args["easetype"] is EaseType et)
        {
            tween.ease = et;
        }
        else if (args["easetype"] is string name && Enum.TryParse(name, true, out EaseType parsed))
        {
            tween.ease = parsed;
        }
        if (isFrom)
        {
            // The object jumps to the given values now and returns to where it was.
            tween.end = tween.Get();
            tween.start = tween.Target(tween.end);
            tween.Set(tween.start);
            tween.hasStart = true;
        }
        return tween;
    }

    void Update()
    {
        if (stopped)
        {
            return;
        }
        // Always scaled frame time: ignoretimescale and looptype are ignored here, unlike iTween,
        // which honours both.
        float dt = Time.deltaTime;
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > 0f)
            {
                return;
            }
            dt = -delayLeft;
        }
        if (!begun)
        {
            Begin();
        }
        elapsed += dt;
        float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Apply(p);
        if (p >= 1f)
        {
            Finish();
        }
    }

    void Begin()
    {
        begun = true;
        if (kind == Kind.Value)
        {
            return;
        }
        // The newest tween of a kind wins over older ones on the same object.
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other.kind == kind && other.begun)
            {
                other.Finish();
            }
        }
        if (!hasStart)
        {
            start = Get();
            end = kind == Kind.Shake ? start : Target(start);
        }
        last = start;
    }

    void Finish()
    {
        if (stopped)
        {
            return;
        }
        // No onstart or oncomplete message is ever sent, unlike iTween, which calls both on their
        // target.
        stopped = true;
        enabled = false;
        Destroy(this);
    }

    void Apply(float p)
    {
        float e = Ease(ease, p);
        // A from or to given as a Vector3 or a Color reads as 0 here, whereas iTween tweens those
        // types too.
        if (kind == Kind.Value)
        {
            // Only numbers are tweened by value in the game.
            float f0 = args["from"] is float a ? a : 0f;
            float f1 = args["to"] is float b ? b : 0f;
            float value = f0 + (f1 - f0) * e;
            if (args["onupdate"] is string method)
            {
                GameObject receiver = args["onupdatetarget"] as GameObject;
                (receiver != null ? receiver : gameObject).SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
            }
            return;
        }
        if (kind == Kind.Shake)
        {
            if (p >= 1f)
            {
                Set(start);
                return;
            }
            Vector3 amount = Amount();
            float fade = 1f - p;
            Set(start + new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z)) * fade);
            return;
        }
        Vector3 cur = start + (end - start) * e;
        // Add tweens move by the step, so changes made by others on the way are kept.
        Set(isAdd ? Get() + (cur - last) : cur);
        last = cur;
    }

    // Where a To, From or Add tween ends when it starts at `from`.
    Vector3 Target(Vector3 from)
    {
        if (isAdd)
        {
            return from + Amount();
        }
        string key = kind == Kind.Move ? "position" : kind == Kind.Rotate ? "rotation" : "scale";
        Vector3 v = args[key] is Vector3 given ? given : from;
        if (args["x"] is float x) v.x = x;
        if (args["y"] is float y) v.y = y;
        if (args["z"] is float z) v.z = z;
        if (kind == Kind.Rotate)
        {
            // Each angle turns the short way round.
            v = new Vector3(from.x + ShortAngle(v.x - from.x), from.y + ShortAngle(v.y - from.y), from.z + ShortAngle(v.z - from.z));
        }
        return v;
    }

    Vector3 Amount()
    {
        Vector3 v = args["amount"] is Vector3 given ? given : Vector3.zero;
        if (args["x"] is float x) v.x = x;
        if (args["y"] is float y) v.y = y;
        if (args["z"] is float z) v.z = z;
        return v;
    }

    Vector3 Get()
    {
        switch (kind)
        {
            case Kind.Rotate: return (isLocal ? transform.localRotation : transform.rotation).eulerAngles;
            case Kind.Scale: return transform.localScale;
            default: return isLocal ? transform.localPosition : transform.position;
        }
    }

    void Set(Vector3 v)
    {
        switch (kind)
        {
            case Kind.Rotate:
                Quaternion q = Quaternion.Euler(v.x, v.y, v.z);
                if (isLocal) transform.localRotation = q; else transform.rotation = q;
                break;
            case Kind.Scale:
                transform.localScale = v;
                break;
            default:
                if (isLocal) transform.localPosition = v; else transform.position = v;
                break;
        }
    }

    // The same turn in -180..180 degrees.
    static float ShortAngle(float delta)
    {
        delta %= 360f;
        return delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
    }

    static float Ease(EaseType type, float t)
    {
        const float back = 1.70158f;
        float u = 1f - t;
        switch (type)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1f - u * u;
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutQuart: return 1f - u * u * u * u;
            case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInBack: return t * t * ((back + 1f) * t - back);
            case EaseType.easeOutBack: return 1f - u * u * ((back + 1f) * u - back);
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f) return t;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * 2f * Mathf.PI / 0.3f) + 1f;
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) * 0.5f : Bounce(2f * t - 1f) * 0.5f + 0.5f;
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        const float k = 7.5625f;
        if (t < 1f / 2.75f) return k * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return k * t * t + 0.984375f;
    }
}
