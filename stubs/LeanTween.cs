// Replaces LeanTween, a tweening library that no registry serves: a small working version written
// from the calls in src/, with only the members they use. The tweens live on a hidden GameObject of
// their own whose Update advances them, and it is made again after a scene reload.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeOutElastic,
    punch
}

public class LTDescr
{
    public int uniqueId;
    internal GameObject target;
    internal bool moves, scale, begun, back, cancelled;
    internal float from, to, time, delay, passed;
    internal Vector3 fromVector, toVector;
    internal int loops, legs;
    internal LeanTweenType ease;
    internal Action<float> onUpdate;
    internal Action onComplete, onStart;

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setEase(LeanTweenType ease)
    {
        this.ease = ease;
        return this;
    }

    public LTDescr setEaseInOutSine()
    {
        return setEase(LeanTweenType.easeInOutSine);
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    /// <summary>
    /// Out and back, forever by default, or the given number of times and then complete.
    /// </summary>
    public LTDescr setLoopPingPong(int loops = -1)
    {
        this.loops = loops;
        legs = 1;
        return this;
    }

    /// <summary>
    /// Positions on the engine stand-in are world positions, which a root object's local position is.
    /// </summary>
    public LTDescr setMoveLocal()
    {
        return this;
    }

    static float Ease(LeanTweenType ease, float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInSine:
                return 1f - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine:
                return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine:
                return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            case LeanTweenType.easeOutElastic:
                return t >= 1f ? 1f : 1f - (float)(Math.Pow(2, -10 * t) * Math.Cos(t * 6 * Math.PI));
            case LeanTweenType.punch:
                return (float)(Math.Sin(t * 3 * Math.PI) * (1 - t));
            default:
                return t;
        }
    }

    /// <summary>
    /// Advances by seconds; true once the tween has ended.
    /// </summary>
    internal bool Advance(float seconds)
    {
        passed += seconds;
        if (!begun)
        {
            if (passed < delay)
                return false;
            begun = true;
            passed -= delay;
            if (moves)
                fromVector = scale ? target.transform.localScale : target.transform.position;
            onStart?.Invoke();
        }

        var t = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        var eased = Ease(ease, back ? 1f - t : t);
        if (!moves)
            onUpdate?.Invoke(from + (to - from) * eased);
        else if (scale)
            target.transform.localScale = fromVector + (toVector - fromVector) * eased;
        else
            target.transform.position = fromVector + (toVector - fromVector) * eased;

        if (t < 1f)
            return false;
        if (legs > 0 && (loops < 0 || legs < loops * 2))
        {
            legs++;
            back = !back;
            passed = 0f;
            return false;
        }
        return true;
    }
}

public class LeanTweenRunner : MonoBehaviour
{
    internal List<LTDescr> tweens = new List<LTDescr>();

    void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            if (tween.cancelled)
                continue;
            // A move or scale tween whose object has been destroyed ends quietly.
            bool orphaned = tween.moves && tween.target == null;
            if (orphaned || tween.Advance(Time.deltaTime))
            {
                tween.cancelled = true;
                tweens.Remove(tween);
                if (!orphaned)
                    tween.onComplete?.Invoke();
            }
        }
    }
}

public static class LeanTween
{
    static LeanTweenRunner runner;
    static int lastId;

    static LTDescr Add(LTDescr tween)
    {
        if (runner == null)
            runner = new GameObject("LeanTween").AddComponent<LeanTweenRunner>();
        tween.uniqueId = ++lastId;
        runner.tweens.Add(tween);
        return tween;
    }

    public static LTDescr value(float from, float to, float time)
    {
        return Add(new LTDescr { from = from, to = to, time = time });
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr { target = gameObject, moves = true, toVector = to, time = time });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr { target = gameObject, moves = true, scale = true, toVector = to, time = time });
    }

    static void Cancel(Predicate<LTDescr> which, bool callOnComplete)
    {
        if (runner == null)
            return;
        foreach (var tween in runner.tweens.ToArray())
        {
            if (which(tween))
            {
                tween.cancelled = true;
                runner.tweens.Remove(tween);
                if (callOnComplete)
                    tween.onComplete?.Invoke();
            }
        }
    }

    /// <summary>
    /// A stale id or -1 does nothing.
    /// </summary>
    public static void cancel(int uniqueId)
    {
        Cancel(tween => tween.uniqueId == uniqueId, false);
    }

    /// <summary>
    /// Cancels every move and scale tween of the object.
    /// </summary>
    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        Cancel(tween => ReferenceEquals(tween.target, gameObject), callOnComplete);
    }

    public static void cancelAll()
    {
        Cancel(tween => true, false);
    }
}
