/*
 * Drives a desert sprite's material. On the first Update it scales the _BottomTex texture by the
 * object's local scale. Then, while the scene's sand storm is active, it lowers _HollowVal by 0.1
 * per second and disables itself once the value drops below -1.
 */
using UnityEngine;

public class DesertShaderChanger : MonoBehaviour
{
    protected bool bChangeScale = false;
    private static readonly int BottomTex = Shader.PropertyToID("_BottomTex");

    private Material mat;

    private SandStorm sand;
    private static readonly int HollowVal = Shader.PropertyToID("_HollowVal");

    private void Start()
    {
        if (!sand)
        {
            // sand stays null when the scene manager has no SpawnStorm, in which case hollowing
            // never runs.
            sand = GameManager.Instance.SceneManager_TD.GetComponent<SpawnStorm>()?.sandStorm;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (!mat)
        {
            // Uses renderer.material, which gives this object its own material instance.
            mat = GetComponent<SpriteRenderer>().material;
        }

        if (!bChangeScale)
        {
            // Scale is proportional to localScale divided by 86. For example, localScale (86, 86)
            // gives (2.1, 4.2), so y tiles twice as densely as x.
            Vector2 newScale = new Vector2(2.1f * transform.localScale.x / 86, 4.2f * transform.localScale.y / 86);
            mat.SetTextureScale(BottomTex, newScale);
            bChangeScale = true;
        }

        // hollow
        if (sand && sand.isActiveAndEnabled)
        {
            mat.SetFloat(HollowVal, mat.GetFloat(HollowVal) - Time.deltaTime * 0.1f);
            // For example, starting from 1, the value passes -1 after about 20 seconds of active
            // storm.
            if (mat.GetFloat(HollowVal) < -1)
            {
                enabled = false;
            }
        }
    }
}
