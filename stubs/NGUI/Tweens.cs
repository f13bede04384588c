// Stand-in for NGUI's tweeners (UITweener, TweenAlpha, TweenColor, TweenPosition, TweenScale): each
// runs from `from` to `to` over `duration` seconds of real time (NGUI ignores the time scale),
// enabled while running, and turns itself off at either end, then runs its onFinished.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// There is no style field here, so every tween plays once and stops, whereas NGUI's UITweener can
/// also loop or ping-pong.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// NGUI's Method also has BounceIn and BounceOut.
    /// </summary>
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public Method method = Method.Linear;
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float factor;
    float direction = 1f;
    bool started;
    float delayLeft;

    public void PlayForward()
    {
        Play(1f);
    }

    public void PlayReverse()
    {
        Play(-1f);
    }

    // Back to the start of the current direction, without playing.
    public void ResetToBeginning()
    {
        started = false;
        factor = direction < 0f ? 1f : 0f;
        Sample(factor);
    }

    void Play(float dir)
    {
        direction = dir;
        enabled = true;
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (!started)
        {
            started = true;
            delayLeft = delay;
        }
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > 0f)
            {
                return;
            }
            dt = -delayLeft;
        }
        factor += (duration > 0f ? dt / duration : 1f) * direction;
        if (factor >= 1f || factor <= 0f)
        {
            factor = Mathf.Clamp01(factor);
            Sample(factor);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(factor);
    }

    void Sample(float f)
    {
        float t = f;
        // These curves are polynomial, with no animationCurve step. NGUI shapes its eases with
        // sine functions and then applies its animationCurve.
        switch (method)
        {
            case Method.EaseIn: t = f * f; break;
            case Method.EaseOut: t = 1f - (1f - f) * (1f - f); break;
            case Method.EaseInOut: t = f * f * (3f - 2f * f); break;
        }
        OnUpdate(t);
    }

    protected abstract void OnUpdate(float t);

    // Finds or adds the tweener and restarts it forward; a zero duration lands on `to` at once.
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tw = go.GetComponent<T>();
        if (tw == null)
        {
            tw = go.AddComponent<T>();
        }
        tw.started = false;
        tw.duration = duration;
        tw.delay = 0f;
        tw.factor = 0f;
        tw.direction = 1f;
        tw.enabled = true;
        return tw;
    }

    protected void FinishIfInstant()
    {
        if (duration <= 0f)
        {
            factor = 1f;
            Sample(1f);
            enabled = false;
        }
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;

    UIRect rect
    {
        get
        {
            if (mRect == null)
            {
                mRect = GetComponent<UIRect>();
            }
            return mRect;
        }
    }

    protected override void OnUpdate(float t)
    {
        if (rect != null)
        {
            rect.alpha = from + (to - from) * t;
        }
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        return Begin(go, duration, alpha, 0f);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay)
    {
        TweenAlpha tw = Begin<TweenAlpha>(go, duration);
        tw.from = tw.rect != null ? tw.rect.alpha : 1f;
        tw.to = alpha;
        tw.delay = delay;
        tw.FinishIfInstant();
        return tw;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    /// <summary>
    /// Only a UIWidget is tinted here; NGUI's TweenColor also drives a Light, Material or
    /// SpriteRenderer.
    /// </summary>
    protected override void OnUpdate(float t)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null)
        {
            w.color = Color.Lerp(from, to, t);
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tw = Begin<TweenColor>(go, duration);
        UIWidget w = go.GetComponent<UIWidget>();
        tw.from = w != null ? w.color : Color.white;
        tw.to = color;
        tw.FinishIfInstant();
        return tw;
    }
}

/// <summary>
/// Unlike NGUI's TweenPosition, this class has no static Begin.
/// </summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float t)
    {
        transform.localPosition = Vector3.Lerp(from, to, t);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float t)
    {
        transform.localScale = Vector3.Lerp(from, to, t);
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tw = Begin<TweenScale>(go, duration);
        tw.from = go.transform.localScale;
        tw.to = scale;
        tw.FinishIfInstant();
        return tw;
    }
}
