/*
 * On Start, assigns the Canvas on this GameObject the GameManager's main camera when bMainCam is
 * set, otherwise its UI camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetupCanvasCamera : MonoBehaviour
{
    public bool bMainCam = false;  

    void Start()
    {
        var canvas = transform.GetComponent<Canvas>();
        if(bMainCam)
            canvas.worldCamera = GameManager.Instance.MainCamera;
        else
            canvas.worldCamera = GameManager.Instance.UICamera;
    }
}
