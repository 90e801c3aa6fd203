using UnityEngine;

public class CanvasGroupBlinker : MonoBehaviour
{
    public float maxOpacity = 1f;
    public float minOpacity = 0.5f;
    public float speed = 1f;

    private CanvasGroup canvasGroup;
    private float a;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        a += Time.deltaTime * speed;
        float t = (Mathf.Sin(a) + 1) / 2;
        canvasGroup.alpha = Mathf.Lerp(minOpacity, maxOpacity, t);
    }
}
