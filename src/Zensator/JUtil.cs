using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Zensator
{
    public enum eEaseCurveType
    {
        EaseOutExpo,
    }

    public static class JUtil
    {
        /// <summary>
        /// Shuffles in place, drawing from the engine's Random so that a seeded run repeats.
        /// </summary>
        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; 0 < i; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// An int from min to max, max excluded.
        /// </summary>
        public static int RandomRange(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// The curve's value at t (0 to 1), scaled from start to end: 0 at t = 0 and exactly 1 at
        /// t = 1 for end 1 and start 0.
        /// </summary>
        public static float GetEaseCurveValue(eEaseCurveType type, float t, float end, float start)
        {
            float curve = 1f <= t ? 1f : 1f - MathF.Pow(2f, -10f * t);
            return start + (end - start) * curve;
        }

        /// <summary>
        /// The stage number in the page address ("stage=N"), 0 when it has none.
        /// </summary>
        public static int GetStageInUrl()
        {
            var match = Regex.Match(Application.absoluteURL ?? "", @"[?&]stage=(\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }
    }
}
