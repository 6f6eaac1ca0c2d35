/*
 * Lists the camp scenes from DecorationManager as buttons and shows details for one at a time.
 * OnActivate fills, or clones, one button per scene, then shows the previous selection or else the
 * first scene. ShowDetail re-enables the old scene's button, disables the new one's, and updates
 * the picture, lock text and confirm button. Confirm fires OnTravelCamp, records the scene as
 * lastCampScene and changes to it.
 */
using Builtin.Common.Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIDecorationPanel : UIInteractivePanel
{
    public Transform sceneList;
    public Image sceneImg;
    public Transform confirmBtn;
    public Transform unlockTxt;
    
    protected DecorationManager.FCampScene selectingScene;

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        var count = 0;
        sceneList.DeactivateAllChild();
        foreach (var campScene in DecorationManager.Instance.CampSceneList)
        {
            // When there are fewer children than scenes, the first child is cloned as a template.
            if (sceneList.childCount <= count)
            {
                GameManager.Instance.Spawn(sceneList.GetChild(0).gameObject, sceneList);
            }

            var item = sceneList.GetChild(count);

            var redDotBtn = item.transform.Find("redDot");
            RedNoteBehaviour behaviour = null;
            if ((bool)redDotBtn && redDotBtn.TryGetComponent<RedNoteBehaviour>(out behaviour))
            {
                behaviour.SetNotifyType(RedNoteNotify.SceneMain, (ulong)campScene.scene);

                // The first scene's red dot is cleared when the panel opens.
                if (count == 0)
                {
                    SingletonClass<RedNoteMgr>.instance.SetNotifyKeyValue(behaviour.notifyDesc, false);
                }
            }
            
            item.GetComponentInChildren<Text>(true).text = campScene.GetTranslatedName();
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowDetail(campScene);
                
                if ((bool)behaviour)
                {
                    SingletonClass<RedNoteMgr>.instance.SetNotifyKeyValue(behaviour.notifyDesc, false);
                }
            });
            
            item.gameObject.SetActive(true);
            ++count;
        }

        // Without a previous selection, the first scene is shown, which needs a non-empty
        // CampSceneList.
        ShowDetail(selectingScene == null ? DecorationManager.Instance.CampSceneList[0] : selectingScene);
    }

    public void Confirm()
    {
        DecorationManager.Instance.OnTravelCamp?.Invoke();
        
        // Recording the scene first lets ShowDetail hide confirm for it later.
        GameManager.Instance.lastCampScene.Value = selectingScene.scene; 
        GameManager.Instance.SceneManager_CMP.ChangeScene(selectingScene.scene);
    }

    public void ShowDetail(DecorationManager.FCampScene campScene)
    {
        if (selectingScene != null)
        {
            // A button's child index equals its scene's index in CampSceneList, because OnActivate
            // filled children in that order.
            sceneList.GetChild(DecorationManager.Instance.CampSceneList.IndexOf(selectingScene)).GetComponent<Button>().interactable = true;
        }
        if (campScene != null)
        {
            sceneList.GetChild(DecorationManager.Instance.CampSceneList.IndexOf(campScene)).GetComponent<Button>().interactable = false;
        }
        else
        {
            return;
        }

        selectingScene = campScene;
        sceneImg.sprite = campScene.img;
        sceneImg.color = campScene.bUnlocked ? Color.white : Color.grey;
        sceneImg.GetComponentInChildren<Text>(true).gameObject.SetActive(!campScene.bUnlocked);
        // Confirm appears only for an unlocked scene that is not the last camp scene.
        confirmBtn.gameObject.SetActive(campScene.bUnlocked && !(GameManager.Instance.lastCampScene.Value == selectingScene.scene));
        unlockTxt.gameObject.SetActive(!campScene.bUnlocked);
    }
}
