/*
 * Decides pseudo-random hits per key: each try succeeds with chance C times the number of tries
 * since that key last hit, and a hit clears the count. C is chosen per p by bisection so that the
 * long-run hit rate equals p, and is cached per exact float p. Failure counts live in a lazily
 * created shared instance.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 伪随机（PRD）：每个 key 连续失败时命中率按 C、2C、3C… 递增，命中后归零，长期命中率等于 p
/// </summary>
public class PseudoRandomManager
{
    public static PseudoRandomManager Instance;

    private readonly Dictionary<int, int> _failCounts = new Dictionary<int, int>();
    private static readonly Dictionary<float, float> _constants = new Dictionary<float, float>();

    public static bool GetPseudoResult(int key, float p)
    {
        // A p of 0 or less, or 1 or more, returns a fixed result without reading or changing any
        // count.
        if (p <= 0) return false;
        if (p >= 1) return true;

        Instance ??= new PseudoRandomManager();
        var tries = Instance._failCounts.TryGetValue(key, out var fails) ? fails + 1 : 1;
        // With C = 0.1, the first, second and third tries succeed with chances 0.1, 0.2 and 0.3.
        if (UnityEngine.Random.value < GetConstant(p) * tries)
        {
            Instance._failCounts.Remove(key);
            return true;
        }
        Instance._failCounts[key] = tries;
        return false;
    }

    private static float GetConstant(float p)
    {
        if (_constants.TryGetValue(p, out var c))
            return c;
        // C lies between 0 and p. The hit rate rises with C, and 40 halvings narrow the interval
        // to p / 2^40.
        double lo = 0, hi = p;
        for (int i = 0; i < 40; i++)
        {
            var mid = (lo + hi) / 2;
            if (ProbabilityOf(mid) < p) lo = mid;
            else hi = mid;
        }
        return _constants[p] = (float)((lo + hi) / 2);
    }

    // long-run hit rate of the PRD with constant c: 1 / expected tries to the first hit
    private static double ProbabilityOf(double c)
    {
        double expected = 0, notYet = 1;
        // From try ceil(1/c) onward the chance is capped at 1, so the series ends there; for c =
        // 0.3 the four tries have chances 0.3, 0.6, 0.9 and 1.
        var maxTries = (int)Math.Ceiling(1 / c);
        for (int n = 1; n <= maxTries; n++)
        {
            var hit = Math.Min(1, c * n);
            expected += n * notYet * hit;
            notYet *= 1 - hit;
        }
        return 1 / expected;
    }
}
