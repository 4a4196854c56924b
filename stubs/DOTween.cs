// Small working replacement of DOTween (DG.Tweening) for path tweens only: DOPath and DOTweenPath
// move a transform along straight lines between its waypoints, at deltaTime * timeScale each frame.
// Every ease plays as Linear and every path type as straight segments.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum PathType { Linear, CatmullRom }

    public enum Ease { Linear }

    public enum AxisConstraint { None }

    public class Tween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public float timeScale = 1;
        internal Transform target;
        internal Vector3[] wps;
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal bool closePath;
        internal bool lookAt;

        internal static void AdvanceAll(float deltaTime)
        {
            foreach (Tween tween in tweens)
            {
                tween.elapsed += deltaTime * tween.timeScale;
                tween.Apply();
            }
        }

        /// <summary>Puts the target at the point of its path that the elapsed time reaches.</summary>
        internal void Apply()
        {
            float progress = elapsed / duration;
            float lap = loops >= 0 && progress >= loops ? 1 : progress % 1;
            List<Vector3> points = wps.ToList();
            if (closePath)
            {
                points.Add(wps[0]);
            }
            float left = lap * Enumerable.Range(1, points.Count - 1).Sum(i => (points[i] - points[i - 1]).magnitude);
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 way = points[i] - points[i - 1];
                if (left <= way.magnitude || i == points.Count - 1)
                {
                    target.localPosition = points[i - 1] + way * (way.magnitude > 0 ? Math.Min(left / way.magnitude, 1) : 0);
                    if (lookAt)
                    {
                        double flat = Math.Sqrt(way.x * way.x + way.z * way.z);
                        target.localRotation = Quaternion.Euler((float)(-Math.Atan2(way.y, flat) * 180 / Math.PI), (float)(Math.Atan2(way.x, way.z) * 180 / Math.PI), 0);
                    }
                    return;
                }
                left -= way.magnitude;
            }
        }
    }

    public class Tweener : Tween
    {
        /// <summary>Turns the target along its way.</summary>
        public Tweener SetLookAt(float lookAhead) { lookAt = true; return this; }
        public Tweener SetEase(Ease ease) => this;
        public Tweener SetOptions(bool closePath, AxisConstraint lockPosition, AxisConstraint lockRotation) { this.closePath = closePath; return this; }
        /// <summary>Tweens here are never killed: a finished one stays at its end.</summary>
        public Tweener SetAutoKill(bool autoKillOnCompletion) => this;
        /// <summary>-1 loops for ever, each loop from the start.</summary>
        public Tweener SetLoops(int loops) { this.loops = loops; return this; }
        public void ForceInit() { Apply(); }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            Tweener tween = new Tweener { target = target, wps = path, duration = duration };
            Tween.tweens.Add(tween);
            return tween;
        }
    }

    /// <summary>A path set in the scene; its tween, turned along the path, is made when first asked for.</summary>
    public class DOTweenPath : MonoBehaviour
    {
        public List<Vector3> wps = new List<Vector3>();
        public PathType pathType;
        public float duration = 1;
        public int loops = 1;
        public bool isClosedPath;
        Tween tween;

        public Tween GetTween()
        {
            if (tween == null)
            {
                tween = transform.DOPath(wps.ToArray(), duration, pathType).SetOptions(isClosedPath, AxisConstraint.None, AxisConstraint.None).SetLoops(loops).SetLookAt(0);
            }
            return tween;
        }
    }
}
