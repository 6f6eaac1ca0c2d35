/*
 * Asset holding, per prop id, a list of card buff entries, each with an unlock level, two weights,
 * two buff override sets and a stack limit, along with the sheet and worksheet names it is tied to
 * and a search range.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "CardBuffDatas", menuName = "ScriptableObjects/CardBuffDatas")]
public class CardBuffDatas : SerializedScriptableObject
{
    public GameObject gm;
    public BuffManager bm;
    public string associatedSheetUID = "YOUR_SHEET_ID";
    public string associatedWorksheet = "CardBuffData";
    public Dictionary<EPropId, List<FCardBuffData>> cardBuffDataDict = new();
    public int searchRange = 400;

    public class FCardBuffData
    {
        public int unlockLv = 0;
        public float weight;
        public float ugWeight;
        public FBuffOvrdInfo buffOvrdInfo;
        public FBuffOvrdInfo ugBuffOvrdInfo;
        public int maxStack;
    }
}
