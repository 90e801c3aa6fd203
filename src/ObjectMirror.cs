using UnityEngine;

/// <summary>
/// Keeps target's own active flag equal to source's every frame. Uses activeSelf, so a source
/// hidden only through its parent still counts as active.
/// </summary>
public class ObjectMirror : MonoBehaviour
{
    public Transform source;
    public Transform target;

    // Update is called once per frame
    void Update()
    {
        target.gameObject.SetActive(source.gameObject.activeSelf);
    }
}
