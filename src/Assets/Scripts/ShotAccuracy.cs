using UnityEngine;

/// <summary>
/// Determines if a shot goes in based on timing, distance, and player state.
/// </summary>
public static class ShotAccuracy
{
    private const float SWEET_SPOT_MIN = 0.6f;  // 60% charge
    private const float SWEET_SPOT_MAX = 0.8f;  // 80% charge
    private const float ON_FIRE_BONUS = 0.35f;

    /// <summary>
    /// Returns true if the shot goes in based on current state.
    /// </summary>
    public static bool ShouldScore(float chargePercent, float distanceToHoop, bool isOnFire, int difficulty)
    {
        // 1. Calculate timing accuracy
        float accuracy = CalculateAccuracy(chargePercent, distanceToHoop);

        // 2. Apply bonuses
        if (isOnFire)
        {
            accuracy += ON_FIRE_BONUS;
        }

        // 3. Apply difficulty modifier
        accuracy += GetDifficultyBonus(difficulty);

        // 4. Clamp and check
        accuracy = Mathf.Clamp01(accuracy);
        return Random.value <= accuracy;
    }

    /// <summary>
    /// Returns the accuracy for UI display or AI logic.
    /// </summary>
    public static float GetAccuracy(float chargePercent, float distanceToHoop, bool isOnFire, int difficulty)
    {
        float accuracy = CalculateAccuracy(chargePercent, distanceToHoop);
        if (isOnFire) accuracy += ON_FIRE_BONUS;
        accuracy += GetDifficultyBonus(difficulty);
        return Mathf.Clamp01(accuracy);
    }

    private static float CalculateAccuracy(float chargePercent, float distanceToHoop)
    {
        // Base accuracy from charge percentage
        float baseAcc;
        if (chargePercent >= SWEET_SPOT_MIN && chargePercent <= SWEET_SPOT_MAX)
        {
            baseAcc = 0.85f;
        }
        else if (chargePercent < SWEET_SPOT_MIN)
        {
            float t = chargePercent / SWEET_SPOT_MIN;
            baseAcc = Mathf.Lerp(0.20f, 0.85f, t);
        }
        else // Over-charged
        {
            float t = (chargePercent - SWEET_SPOT_MAX) / (1f - SWEET_SPOT_MAX);
            baseAcc = Mathf.Lerp(0.85f, 0.15f, t);
        }

        // Distance penalty (rough check)
        float distancePenalty = 0f;
        if (distanceToHoop > 4.5f) distancePenalty = 0.15f;
        else if (distanceToHoop > 3.0f) distancePenalty = 0.05f;

        return baseAcc - distancePenalty;
    }

    private static float GetDifficultyBonus(int difficulty)
    {
        // 0: Easy, 1: Medium, 2: Hard, 3: Boss
        switch (difficulty)
        {
            case 0: return -0.15f;
            case 1: return 0.05f;
            case 2: return 0.20f;
            default: return 0f;
        }
    }
}
