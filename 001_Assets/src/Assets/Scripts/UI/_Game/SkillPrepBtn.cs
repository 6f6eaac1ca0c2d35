/*
 * Shows a skill on the skill-editing screen. SetupBtn turns the bound object into an ESkillId and
 * shows that skill's icon. SetupDetailPanel fills the detail panel's name and info children from
 * SkillManager and hides every other child.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 技能编辑场景的技能按钮
/// </summary>
public class SkillPrepBtn : PropBtn
{
    [HideInInspector]public ESkillId skillId = default;
    
    public override void SetupBtn(object obj)
    {
        // The id is parsed from the object's string form. If parsing fails, TryParse writes the
        // enum's default value.
        Enum.TryParse(obj.ToString(), out this.skillId);
        base.SetupBtn(obj);
        base.image.sprite = SkillManager.Instance.GetSkillById(this.skillId).img;
    }

    public override bool SetupDetailPanel()
    {
        if (this.skillId == ESkillId.none) return false;
        // 本面板是特别映射的，不会自动生成新的物体，用完直接隐藏。扩展另一个组件Spawn新的。
        for (int i = 0; i < this.detailPanel.childCount; i++)
        {
            Transform child = this.detailPanel.GetChild(i);
            // Name and info children are filled in but not reactivated here. Any other child, such
            // as upgrade lines from an in-game button, is hidden.
            if (child.name == "name")
            {
                child.GetComponent<Text>().text = SkillManager.Instance.GetSkillById(this.skillId).GetTranslatedName();
                continue;
            }

            if (child.name == "info")
            {
                child.GetComponent<Text>().text = SkillManager.Instance.GetSkillById(this.skillId).GetTranslatedInfo();
                continue;
            }
            
            child.gameObject.SetActive(false);
        } 
        
        return true;
    }
}
