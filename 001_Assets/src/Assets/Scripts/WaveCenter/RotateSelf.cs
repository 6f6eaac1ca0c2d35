using UnityEngine;

[ExecuteInEditMode]
public class RotateSelf : MonoBehaviour
{
    [SerializeField]
    float rotateSpeed;

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward * (rotateSpeed * Time.deltaTime));
    }
}
