/*
 * Holds a static, in-memory tree of advances, their waves and each wave's options. SaveOptions
 * creates the list on first use. It then finds or adds the AdvanceData for the given advance
 * vector and the WaveData for the wave index, and each new wave starts with an empty options list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdvanceData
{
    public Vector2 advance;
    public List<WaveData> waves;
}

public class WaveData
{
    public int index;
    public List<OptionData> options;
}

public class OptionData
{
    public int index;
    public ETeamId teamId;
    public List<EPropId> rewards;
}

public static class GamingDataManager
{
    public static List<AdvanceData> advances;

    public static void SaveOptions(Vector2 advance,int wave)
    {
        if (advances == null)
        {
            advances = new List<AdvanceData>();
        }
        // The match uses Vector2 ==, which in Unity treats nearly equal vectors as equal.
        var advanceData = advances.Find(x => x.advance == advance);
        if (advanceData == null)
        {
            advanceData = new AdvanceData() { advance = advance, waves = new List<WaveData>() };
            advances.Add(advanceData);
        }
        var waveData = advanceData.waves.Find(x => x.index == wave);
        if (waveData == null)
        {
            waveData = new WaveData() { index = wave , options = new List<OptionData>()};
            advanceData.waves.Add(waveData);
        }
    }
}
