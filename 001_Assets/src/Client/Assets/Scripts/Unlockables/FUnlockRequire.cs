/*
 * Unlock requirements answered through IsSatisfied. The base always passes. The scene variant
 * passes when SceneManager_CMP exists and its thisScene equals checkScene. The level variant
 * passes when SceneManager_TD's current mission has level lv and is marked passed.
 */
using UnityEngine;
 
public class FUnlockRequire
{
    public virtual bool IsSatisfied()
    {
        return true;
    }
}

 public class FUnlockRequireScene : FUnlockRequire
 {
     /// <summary>
     /// Compared by plain equality, so the default passes only when thisScene is EScene.all itself.
     /// </summary>
     public EScene checkScene = EScene.all;
     public override bool IsSatisfied()
     {
         if (GameManager.Instance.SceneManager_CMP && GameManager.Instance.SceneManager_CMP.thisScene == checkScene) 
         {
             return true;
         }
 
         return false;
     }
 }

 public class FUnlockRequireCurrentLvPass : FUnlockRequire
 {
     public int lv;

     public override bool IsSatisfied()
     {
         if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.Lv == lv && GameManager.Instance.SceneManager_TD.currentMission.bPassed)
         {
             return true;
         }
 
         return false;
     }
 }
