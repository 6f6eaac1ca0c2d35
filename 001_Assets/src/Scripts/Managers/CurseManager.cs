/*
 * Holds the curses active in the current run. AddCurse starts a curse's mods and stamps the
 * current wave on it. OnWaveEnd, hooked to WaveManager's clear event on each scene load, counts
 * down waveRemain and ends the curses that reach zero, while ClearCurse ends them all. The top UI
 * panel is refreshed after each change. GetCurseSets draws curses of one level into random sets
 * for selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Framework.Resource;
using Sirenix.OdinInspector;

public class CurseManager : LogoutCallbackMono
{
    public static CurseManager Instance;
    
    /// <summary>
    /// 本局已添加的诅咒/奖励
    /// </summary>
    public List<Curse> currentCurses = new();
    public Dictionary<int, List<FPropNum>> waveCurseReward = new();
    public List<Curse> curseDatas;

    protected override void Awake()
    {
        base.Awake();

        // A second manager logs an error and destroys the older one's GameObject, so the newest
        // instance wins.
        if(Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }
        Instance = this;

        currentCurses = new List<Curse>();
        
        // Both handlers are removed again in OnDestroy.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnload;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnload;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (WaveManager.Instance)
        {
            // Subscribes only when the loaded scene has a WaveManager; OnSceneUnload removes the
            // handler again.
            WaveManager.Instance.OnClearEnemyOfWave += OnWaveEnd;
        } 
    }

    private void OnSceneUnload(Scene scene)
    {
        // Drops the curses without calling CurseEnd on their mods.
        currentCurses.Clear();

        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= OnWaveEnd;
        }
    }
    
    public void ClearCurse()
    {
        // Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
        for (int i = currentCurses.Count - 1; i >= 0; i--)
        {
            Curse curse = currentCurses[i];

            for (int j = 0; j < curse.curseMods.Count; j++)
            {
                curse.curseMods[j].CurseEnd();
            }
            
            currentCurses.RemoveAt(i);
        }
        
        if(UIManager.Instance != null && UIManager.Instance.UITopPanel!= null)
        {
            // The exception is logged and then rethrown, so the caller still sees the failure.
            try
            {
                UIManager.Instance.UITopPanel.RefreshPanel();
            }
            catch (System.Exception)
            {
                Debug.LogError("Add curse error");
                throw;
            }
        }
    }

    public void AddCurse(Curse curse)
    {
        currentCurses.Add(curse);
        
        for (int j = 0; j < curse.curseMods.Count; j++)
        {
            curse.curseMods[j].CurseBegin();
        }

        if (WaveManager.Instance != null)
        {
            // Without a WaveManager, beginWave keeps whatever value the curse already had.
            curse.beginWave = WaveManager.Instance.WaveCount;
        }
        
        if(UIManager.Instance != null && UIManager.Instance.UITopPanel!= null)
        {
            try
            {
                UIManager.Instance.UITopPanel.RefreshPanel();
            }
            catch (System.Exception)
            {
                Debug.LogError("Add curse error");
                throw;
            }
        }
    }

    void OnWaveEnd(int waveIndex)
    {
        // Iterates backwards so that Remove inside the loop does not skip the next curse.
        for (int i = currentCurses.Count - 1; i >= 0; i--)
        {
            Curse curse = currentCurses[i];
            // The wave in which a curse was added is not counted. With beginWave 3 and waveRemain
            // 2, the end of wave 3 is skipped, wave 4 brings it to 1, and wave 5 brings it to 0,
            // ending its mods and removing it.
            if (waveIndex > curse.beginWave)
            {
                curse.waveRemain--;
                if (curse.waveRemain<=0)
                {
                    for (int j = 0; j < curse.curseMods.Count; j++)
                    {
                        curse.curseMods[j].CurseEnd();
                    }
                    
                    currentCurses.Remove(curse);
                }
            }
        }
        
        if(UIManager.Instance != null && UIManager.Instance.UITopPanel!= null)
        {
            UIManager.Instance.UITopPanel.RefreshPanel();
        }
    }
    
    /// <param name="rewardWave">从该波开始经，推进，防线后获得</param>
    public void AddCurseRewardWave(int rewardWave, List<FPropNum> reward)
    {
        waveCurseReward.AddOrEdit(rewardWave, reward);
    }

    /// <summary>
    /// Takes curses of level lv from curseDatas, replaces each with its Clone() result, then fills
    /// the sets by removing random picks from that pool. Once the pool is empty the remaining sets
    /// stay short: with setCount 3, curseCount 2 and four curses in temp, the sets hold 2, 2 and 0.
    /// </summary>
    public List<List<Curse>> GetCurseSets(int lv, int setCount, int curseCount)
    {
        // Get all curses data from Curse Data.
        List<Curse> temp = curseDatas.Where(c => c.lv == lv).ToList().RandomItems(setCount*curseCount);

        List<List<Curse>> _curseSets;
        for (int i = 0; i < temp.Count; i++)
        {
            temp[i] = temp[i].Clone();
        }

        // Choose a random curse to current.
        _curseSets = new List<List<Curse>>();

        for (int i = 0; i < setCount; i++)
        {
            _curseSets.Add(new List<Curse>());
            
            for (int j = 0; j < curseCount; j++)
            {
                if (temp.Count == 0) break;
                int randomIndex = Random.Range(0, temp.Count);
                
                _curseSets.Last().Add(temp[randomIndex]);
                
                temp.RemoveAt(randomIndex);
            }
        }

        return _curseSets;
    }

    /// <summary>
    /// On logout the whole manager object is destroyed.
    /// </summary>
    public override void OnLogoutCallback(bool result)
    {
        Destroy(gameObject);
    }
}
