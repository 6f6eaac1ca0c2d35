/*
 * Shows the cancel-build button while a card with a pending building, or a skill, is being
 * dragged, by scaling it between 0 and 1. HighLight grows it to 1.2 and EndHighLight snaps it
 * back.
 */
using DG.Tweening;
using UnityEngine;

public class UICancelBuildBtn : MonoBehaviour
{

    public bool bHighlight = false;

    // Start is called before the first frame update
    public void Start()
    {
        this.transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        if ((PlayerController.draggingCard && BuildManager.Instance.newBuildingId != EPropId.none) || SkillManager.draggingSkill) // 拖拽状态下
        {
            // While highlighted, Update leaves the scale alone so the 1.2 grow tween is not
            // overridden.
            if (!bHighlight)
            {
                this.transform.localScale = Vector3.one;
            }
        }
        else
        {
            EndHighLight();
            this.transform.localScale = Vector3.zero;
        }
    }

    public void HighLight()
    {
        if (bHighlight) { return; }
        bHighlight = true;
        // SetUpdate(true) lets the tween run while game time is slowed during placement.
        this.transform.DOScale(1.2f, 0.2f).SetUpdate(true);
    }
    
    public void EndHighLight()
    {
        if (!bHighlight) { return; }
        bHighlight = false;
        this.transform.localScale = Vector3.one;
    }
}
