/*
 * Keeps the camp scenes, each with unlock targets. While the manager is enabled, each locked scene
 * listens to its unachieved targets and saves the camp list through GameManager on every progress
 * tick. Once every target is achieved, the scene unlocks itself and shows an info message.
 * RefreshDecorationScene instead takes unlock state from the SDK player's data.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class DecorationManager : SerializedMonoBehaviour
{
    private static DecorationManager _instance;
    public static DecorationManager Instance
    {
        get
        {
            // Outside play mode a missing instance is loaded from the manager prefab in
            // DefaultPackage, giving edit-time code access to its data; in play mode it stays
            // whatever Awake set.
            if (!Application.isPlaying && _instance == null)
                _instance = Framework.Resource.AssetsLoader.LoadAssetSync<DecorationManager>("Assets/Prefabs/Res/Managers/DecorationManager.prefab", "DefaultPackage");
            return _instance;
        }
        set => _instance = value;
    }

    public List<FCampScene> CampSceneList = new();

    public UnityAction OnTravelCamp;

    
    
    private void Awake()
    {
        // A newer manager replaces the older one and destroys its GameObject.
        if (_instance)
            Destroy(_instance.gameObject);
        _instance = this;
    }

    /// <summary>
    /// Enable and disable pair up: each scene's target listeners are added here and removed in
    /// OnDisable.
    /// </summary>
    private void OnEnable()
    {
        foreach (FCampScene campScene in CampSceneList)
        {
            campScene.OnAssign();
        }
    }

    private void OnDisable()
    {
        foreach (FCampScene campScene in CampSceneList)
        {
            campScene.OnUnassign();
        }
    }
    public void UnlockDecorationScene(FCampScene scene)
    {
        scene.bUnlocked = true;
        GameManager.Instance.SaveCampSceneList();
    }

    public void RefreshDecorationScene()
    {
        foreach (FCampScene campScene in CampSceneList)
        {
            // Overwrites every scene's local unlock state with whether the SDK player owns that
            // scene.
            campScene.bUnlocked = SdkManager.Player.Exist(campScene.scene);
        }
    }

    public FCampScene GetCampById(EScene id)
    {
        foreach (FCampScene campScene in CampSceneList)
        {
            if (campScene.scene == id)
                return campScene;
        }
        return null;
    }
    

    public class FCampScene
    {
        public EScene scene=EScene.camp_default;
        public Sprite img;
        public bool bUnlocked = false;

        public List<TaskTarget> unlockTargets = new();

        public string GetTranslatedName()
        {
            // Looks up the key EScene/<scene name> and falls back to the enum name when the
            // translation is null.
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.EScene + "/" +  scene) ?? scene.ToString();
        }

        public string GetTranslatedUnlockInfo()
        {
            var s = "";
            for (int i = 0; i < unlockTargets.Count; i++)
            {
                // Keys take the form EScene/<scene>/SceneUnlockInfo/<index>; with no targets the
                // empty string is returned.
                return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.EScene + "/" +  scene + "/"  +  ETranslateType.SceneUnlockInfo + "/" + i); 
            }

            return s;
        }

        /// <summary>
        /// Scenes already unlocked subscribe to nothing; otherwise only targets not yet achieved
        /// are hooked up.
        /// </summary>
        public void OnAssign()
        {
            //AchievedAlready
            if(bUnlocked)
                return;
            foreach (var target in unlockTargets)
            {
                if (!target.IsTargetAchieve())
                {
                    target.AddDelegate();
                    target.OnTargetProgress += OnTargetProgress;
                    target.OnTargetAchieve += OnTargetAchieve;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from every target, including any OnAssign skipped.
        /// </summary>
        public void OnUnassign()
        {
            foreach (var target in unlockTargets)
            {
                target.RemoveDelegate();
                target.OnTargetProgress -= OnTargetProgress;
                target.OnTargetAchieve -= OnTargetAchieve;
            }
        }
        private void OnTargetProgress()
        {
            GameManager.Instance.SaveCampSceneList();
        }
        /// <summary>
        /// Unlocks only once every target is achieved; a target still open returns early.
        /// </summary>
        private void OnTargetAchieve()
        {
            foreach (var target in unlockTargets)
            {
                if (!target.IsTargetAchieve())
                    return;
            }
            DecorationManager.Instance.UnlockDecorationScene(this);
            UIManager.Instance.ShowInfo(I2.Loc.LocalizationManager.GetTermTranslation("UI/Info/UnlockCampScene") + Environment.NewLine + this.GetTranslatedName());
        }
    }
}
