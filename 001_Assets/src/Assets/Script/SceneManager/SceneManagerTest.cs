/*
 * Sets up a tower-defense test scene. On Start it builds land graphs inside a 60 by 60 world
 * bound, registers each active land tilemap, then creates a one-wave mission, grants coins and
 * draws cards. AllAvailLandPos holds the open land positions of every registered land in one flat
 * list. It is rebuilt at the end of Start, after each build finishes and when a building is about
 * to be removed. GameOver ends at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SceneManagerTest : SceneManagerTowerDefense {
    /// <summary>
    /// Centered at the origin with size 60, so it covers -30 to 30 on both axes; graph setup, graph
    /// update and cell tagging all use it.
    /// </summary>
    public Bounds worldBound = new(Vector2.zero, Vector2.one * 60);

    [HideInInspector]
    public List<Vector3> AllAvailLandPos = new();

    protected override void OnEndBuild(Building buildComp) {
        base.OnEndBuild(buildComp);
        RefreshAvailLandPos();
    }

    protected override void OnPreRemoveBuilding(Building buildComp, bool bReturnMat) {
        base.OnPreRemoveBuilding(buildComp, bReturnMat);
        RefreshAvailLandPos();
    }

    protected override void Start() {
        LandManager.Instance.SetupGraphsTGS(worldBound);

        // Only active children on the Land layer count as land: each is tagged from its own
        // tilemap and its "wall" child, whose object is then hidden.
        for (int i = 0; i < LandManager.Instance.transform.childCount; ++i) {
            var tf = LandManager.Instance.transform.GetChild(i);
            if (tf.gameObject.activeSelf) {
                if (tf.gameObject.layer == (int)ELayer.Land)
                {
                    LandManager.Instance.SetupLandCellTag(tf.GetComponent<Tilemap>(), tf.Find("wall").GetComponent<Tilemap>(), CenterLandPos);
                    tf.Find("wall").gameObject.SetActive(false);
                    // Registered under the fixed center (0.5, -5.5); RefreshAvailLandPos walks
                    // this dictionary.
                    LandManager.Instance.posLandDict.Add(new Vector3(0.5f, -5.5f), new FLandInfo { CenterPos = new Vector3(0.5f, -5.5f), transform = tf });
                }
            }
        }


        GameManager.Instance.SceneManager_TD = this;
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = false;
        LandManager.Instance.WallMap.GetComponent<TilemapCollider2D>().enabled = true;
        LandManager.Instance.UpdateGraphs(worldBound);
        // Origin is -extents + CenterLandPos, i.e. (-30,-30) shifted by CenterLandPos, the
        // bottom-left corner of a 60 by 60 grid.
        LandManager.Instance.UpdateTGSCellTag(worldBound.center, (int)worldBound.size.x, (int)worldBound.size.y, -worldBound.extents + CenterLandPos);
        // Set only after graphs and cell tags are built.
        LandManager.Instance.initCompleted = true;

        // Minimal mission: one default wave entry, with WaveCount set to 1 to match it.
        currentMission = new();
        currentMission.waveData = new();
        currentMission.waveData.AddNew(new FMission.WaveEnemyData());
        WaveManager.Instance.WaveCount = 1;

        PlayerController.Instance.AddCoin(10000);
        DrawCards();

        // Runs after the lands above are registered, so the list covers them.
        RefreshAvailLandPos();
        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.st_music);
        GameManager.Instance.LoadTeamInfo();
    }

    public override IEnumerator<float> GameOver(bool gameClear = false) {
        yield break;
    }

    public void RefreshAvailLandPos() {
        AllAvailLandPos.Clear();
        foreach (var land in LandManager.Instance.posLandDict) {
            // The returned list is pooled, so its positions are copied into AllAvailLandPos before
            // it is released.
            var list = LandManager.Instance.GetAllAvailableLandPosNonAlloc(land.Value, true);
            AllAvailLandPos.AddRange(list);
            LandManager.Instance.ReleaseGetAllAvailableLandPos(list);
        }
    }
}
