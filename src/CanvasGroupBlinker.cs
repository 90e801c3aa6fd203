/*
 * Pulses the CanvasGroup's alpha between minOpacity and maxOpacity along a sine wave; phase grows
 * by speed per second, so at speed 1 one full cycle takes about 6.28 s.
 */
using UnityEngine;

public class CanvasGroupBlinker : MonoBehaviour
{
    public float maxOpacity = 1f;
    public float minOpacity = 0.5f;
    public float speed = 1f;

    private CanvasGroup canvasGroup;
    private float phase;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        phase += Time.deltaTime * speed;
        float t = (Mathf.Sin(phase) + 1) / 2;
        canvasGroup.alpha = Mathf.Lerp(minOpacity, maxOpacity, t);
    }
}
