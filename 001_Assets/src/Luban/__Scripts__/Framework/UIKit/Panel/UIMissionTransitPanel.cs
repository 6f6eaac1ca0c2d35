/*
 * Transition panel that lays out one marker per available mission in a row and connects
 * consecutive markers with lines. Child 0 of lvPath is the marker template and is cloned when
 * there are too few markers. Each marker uses its children by index: 0 is the passed mark, 1 is
 * the last-level mark, 2 is the green line and 3 is the red line. A red line from a passed mission
 * to the next unpassed one is stored as movingLine, and Update grows it with the loading progress.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.UI.Extensions;

/// <summary>
/// t5过渡页面 
/// </summary>
public class UIMissionTransitPanel : UITransitPanel
{
    public List<Sprite> missionSpriteList = new List<Sprite>();
    public Transform lvPath;

    protected UILineRenderer movingLine;
    /// <summary>
    /// resolutionDiv converts line length into UILineRenderer resolution. halfImgScale is the gap
    /// left at each end so lines stop short of the marker images.
    /// </summary>
    protected float resolutionDiv = 40f,halfImgScale=20f;

    private void Start()
    {
        var list = MissionManager.Instance.AvailMissionList;
        int lvsum = list.Count;
        // With zero or one mission there is nothing to connect, so the whole path is hidden.
        if (lvsum<=1) 
        {
            lvPath.gameObject.SetActive(false);
            return;
        }


        lvPath.gameObject.SetActive(true);
        lvPath.DeactivateAllChild();
        // Markers are spread evenly over 60% of the path width. Example: width 1000 and 4 missions
        // gives pathWidth 600, interval 150, xStart -225, so x positions are -225, -75, 75 and
        // 225.
        var pathWidth = lvPath.GetComponent<RectTransform>().rect.width*0.6f;
        float interval = pathWidth / lvsum;
        float xStart = -pathWidth * 0.5f + (interval * 0.5f);

        for (int i = 0; i < lvsum; i++)
        {
            FMission mission;
            if (i >= lvsum)
            {
                mission = new FMission();
                mission.Lv = i + 1;
                mission.Seed = 5000;
                mission.Scene = EScene.none; 
                list.Add(mission);
            }

            mission = list[i];

            // Clones the template marker when there are not yet enough children for index i.
            if (lvPath.childCount <= i)GameManager.Instance.Spawn(lvPath.GetChild(0).gameObject, lvPath);

            var tempRect = lvPath.GetChild(i).GetComponent<RectTransform>();
            tempRect.anchoredPosition = new Vector2(xStart + i * interval, 0);
            tempRect.GetChild(0).gameObject.SetActive(mission.bPassed);
            tempRect.GetChild(1).gameObject
                .SetActive(mission.Lv >= lvsum);

            if (i >= 1)
            {
                var preRect = lvPath.GetChild(i - 1).GetComponent<RectTransform>();
                var preMission = list[i - 1];

                var greenLine =
                    tempRect.GetChild(2).GetComponent<UILineRenderer>(); 
                // dir runs from this marker toward the previous one in this marker's local space.
                // Both ends are trimmed by 20 units. Example: dir (-150,0) gives points (-130,0)
                // and (-20,0), length 110, resolution 2.75.
                var dir = preRect.anchoredPosition - tempRect.anchoredPosition;
                greenLine.Points[0] = dir - dir.normalized * halfImgScale;
                greenLine.Points[1] = dir.normalized * halfImgScale;
                greenLine.Resolution =(greenLine.Points[1] - greenLine.Points[0]).magnitude/resolutionDiv;
                greenLine.gameObject.SetActive(true);

                var redLine = tempRect.GetChild(3).GetComponent<UILineRenderer>();
                // The full red segment is drawn when both missions are passed or this mission has
                // failed at least once.
                if ((preMission.bPassed && mission.bPassed) || (mission.failCount > 0))
                {
                    redLine.Points[0] = dir - dir.normalized * halfImgScale;
                    redLine.Points[1] = dir.normalized * halfImgScale;
                    redLine.Resolution =  (redLine.Points[1] - redLine.Points[0]).magnitude / resolutionDiv;
                    redLine.gameObject.SetActive(true);
                }
                else if (preMission.bPassed && !mission.bPassed) //红线和进度条连接
                {
                    movingLine = redLine;
                    // Starts collapsed at the previous marker's end, so Update can extend it. If
                    // the scene's current level is this mission, it is drawn full right away.
                    movingLine.Points[0] = movingLine.Points[1] =  dir - dir.normalized * halfImgScale;

                    if (GameManager.Instance.SceneManager_TD &&
                        GameManager.Instance.SceneManager_TD.thisLv == mission.Lv)
                    {
                        movingLine.Points[1] = dir.normalized * halfImgScale;
                    }

                    movingLine.Resolution =  (movingLine.Points[1] - movingLine.Points[0]).magnitude / resolutionDiv;
                    
                    movingLine.gameObject.SetActive(true);
                }
                else
                {
                    // Any other pair hides the red line, which also clears state left on a reused
                    // marker.
                    redLine.gameObject.SetActive(false);
                }
            }

            tempRect.gameObject.SetActive(true);
        }
    }

    protected override void Update()
    {
        base.Update();
        //推进进度条的连线进度
        if (progressHandle != null)
        {
            // Vector3.Lerp clamps smoothLoadProgress to 0..1, so the line's far end moves from its
            // start toward the near end of this marker as loading advances, and never overshoots.
            if (movingLine)
            {
                var dir =movingLine.Points[0] - movingLine.Points[1];
                movingLine.Points[1] = Vector3.Lerp(movingLine.Points[0], dir.normalized * halfImgScale, smoothLoadProgress);
                movingLine.Resolution = (movingLine.Points[1] - movingLine.Points[0]).magnitude / resolutionDiv;
            }
        }
    }
}
