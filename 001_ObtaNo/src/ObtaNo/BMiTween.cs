using System;
using System.Collections;
using UnityEngine;

namespace ObtaNo
{
    /// <summary>
    /// A small tweener. Each tween is a component on its target that runs over frames from "from" to
    /// "to" in "time" seconds (default 1) after "delay" seconds, easing out along a sine: ValueTo sends
    /// each value to the target's "onupdate" method and MoveTo sets the target's position; at the end
    /// "oncomplete" is called, all by SendMessage. "ignoretimescale" runs it on real time. Tweens on
    /// one object run side by side; "name" lets Stop end one.
    /// </summary>
    public class BMiTween : MonoBehaviour
    {
        public enum EaseType { easeOutSine }

        private string tweenName;
        private float time = 1;
        private float startTime;
        private bool ignoreTimeScale;
        private string onUpdate;
        private string onComplete;
        private float from, to;
        private bool isMove;
        private Vector3 fromPosition, toPosition;

        /// <summary>
        /// Pairs of key and value.
        /// </summary>
        public static Hashtable Hash(params object[] args)
        {
            Hashtable hash = new Hashtable();

            for (int i = 0; i < args.Length; i += 2) { hash[args[i]] = args[i + 1]; }

            return hash;
        }

        public static void ValueTo(GameObject target, Hashtable args)
        {
            BMiTween tween = Begin(target, args);
            tween.from = Convert.ToSingle(args["from"]);
            tween.to = Convert.ToSingle(args["to"]);
            tween.onUpdate = args["onupdate"] as string;
        }

        public static void MoveTo(GameObject target, Vector3 position, float time)
        {
            BMiTween tween = Begin(target, Hash("time", time));
            tween.isMove = true;
            tween.fromPosition = target.transform.position;
            tween.toPosition = position;
        }

        public static void Stop(GameObject target, string name)
        {
            foreach (BMiTween tween in target.GetComponentsInChildren<BMiTween>())
            {
                if (tween.gameObject == target && tween.tweenName == name) { Destroy(tween); }
            }
        }

        private static BMiTween Begin(GameObject target, Hashtable args)
        {
            BMiTween tween = target.AddComponent<BMiTween>();
            tween.tweenName = args["name"] as string;
            tween.onComplete = args["oncomplete"] as string;
            tween.ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];

            if (args.ContainsKey("time")) { tween.time = Convert.ToSingle(args["time"]); }

            tween.startTime = tween.Now() + (args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0);
            return tween;
        }

        private float Now()
        {
            return ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
        }

        protected void Update()
        {
            float elapsed = Now() - startTime;

            if (elapsed < 0) { return; }

            float t = Mathf.Clamp01(elapsed / time);
            float eased = Mathf.Sin(t * Mathf.PI * 0.5f);
            bool done = t >= 1;

            // The last step gives the end value exactly, so callers may test for it.
            if (isMove)
            {
                transform.position = done ? toPosition : Vector3.Lerp(fromPosition, toPosition, eased);
            }
            else if (onUpdate != null)
            {
                gameObject.SendMessage(onUpdate, done ? to : from + (to - from) * eased);
            }

            if (!done) { return; }

            if (onComplete != null) { gameObject.SendMessage(onComplete); }

            Destroy(this);
        }
    }
}
