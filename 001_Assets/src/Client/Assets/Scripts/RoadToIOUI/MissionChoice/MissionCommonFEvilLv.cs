/*
 * Interactable for choosing a mission, with a serialisable config whose single setting hides team
 * choice.
 */
using System;
using Framework.UIKit;
using I2.Loc;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class MissionChoose : Interactable
{
    public MissionChooseConfig config;
    
    [Serializable]
    public class MissionChooseConfig
    {
        public bool hideTeamChoose = false;
    }
}
