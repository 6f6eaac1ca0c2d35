/*
 * Keeps at most one pirate boat on the world map. After each qualifying wave event it rolls a
 * chance, then places the boat on a free pirate position, preferring positions far from the
 * origin. The boat's position moves from LandManager's free collections to occupiedPos when it
 * spawns, and back again when the boat is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class SpawnPirateBoat : MonoBehaviour
{
    public int spawnMinWave = 3;
    public float spawnMinDist = 14;
    public float pirateBoatSpawnPossibility;
    public Transform pirateBoat;
    public bool spawnOnWaveBegin;

    /// <summary>
    /// The event used depends on spawnOnWaveBegin, so OnDisable must see the same value to
    /// unsubscribe from the same event.
    /// </summary>
    private void OnEnable()
    {
        if (WaveManager.Instance)
        {
            if (!spawnOnWaveBegin)
            {
                WaveManager.Instance.OnClearEnemyOfWave += OnClearEnemyOfWave;
            }
            else WaveManager.Instance.OnEnterNight += OnClearEnemyOfWave;
        }
    }

    private void OnDisable()
    {
        if (WaveManager.Instance)
        {
            if (!spawnOnWaveBegin)
            {
                WaveManager.Instance.OnClearEnemyOfWave -= OnClearEnemyOfWave;
            }
            else WaveManager.Instance.OnEnterNight -= OnClearEnemyOfWave;
        }
    }

    protected void OnClearEnemyOfWave(int waveIndex)
    {
        // Spawns only when no boat exists and the wave is at least spawnMinWave. For example, with
        // a possibility of 0.25 about one in four qualifying waves spawns a boat.
        if (!pirateBoat && Random.value < pirateBoatSpawnPossibility && waveIndex >= spawnMinWave)
        {
            SpawnBoatRandPos();
        }
    }

    public void SpawnBoatRandPos()
    {
        // Replacing a boat first returns its stop position to the free collections, so that
        // position is a candidate below.
        if (pirateBoat)
        {
            GameManager.Instance.Despawn(pirateBoat);
            Vector3 stopPos = pirateBoat.GetComponent<PirateBoat>().stopPos;
            LandManager.Instance.connectableEmptyPos.Add(stopPos);
            LandManager.Instance.emptyPosForPirate.Add(stopPos);
            LandManager.Instance.occupiedPos.Remove(stopPos);
        }

        List<Vector3> posArray = LandManager.Instance.emptyPosForPirate.ToList();
        posArray.Shuffle();
        bool bValidPos = false;
        foreach (Vector3 pos in posArray)
        {
            // Distance is measured from the world origin. The shuffle makes the choice among
            // far-enough positions random.
            if (pos.magnitude >= spawnMinDist)
            {
                SpawnBoat(pos); 
                bValidPos = true; 
                break;
            }
        }

        // When no position is far enough, the farthest one is used. This needs at least one free
        // position; with none, posArray[0] throws.
        if (!bValidPos)
        {
            Debug.Log("Not found pos for boat, fallback:");

            Vector3 maxPos = posArray[0];
            foreach (Vector3 pos in posArray)
            {
                Debug.Log(pos);
                if (pos.magnitude > maxPos.magnitude)
                {
                    maxPos = pos;
                }
            }

            Debug.Log($"fallback pos: {maxPos}");
            SpawnBoat(maxPos);
        }
    }

    /// <summary>
    /// Reverses the release bookkeeping: the position leaves both free collections and joins
    /// occupiedPos. It is also stored on the boat so it can be returned later.
    /// </summary>
    public Transform SpawnBoat(Vector3 pos)
    {
        pirateBoat = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.mt_pirateBoat), pos);
        pirateBoat.GetComponent<PirateBoat>().stopPos = pos;

        LandManager.Instance.connectableEmptyPos.Remove(pos);
        LandManager.Instance.emptyPosForPirate.Remove(pos);
        LandManager.Instance.occupiedPos.Add(pos);
        return pirateBoat;
    }
}
