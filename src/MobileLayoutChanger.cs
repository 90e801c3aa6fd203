/*
 * Chooses once, at Start, between this RectTransform's own layout and that of mobileLayout,
 * copying world position, sizeDelta and localScale.
 */
using UnityEngine;

public class MobileLayoutChanger : MonoBehaviour
{
    public RectTransform mobileLayout;

    private RectTransform rectTransform;

    private Vector2 originalSize;
    private Vector3 originalScale;

    private Vector2 originalPosition;

    /// <summary>
    /// The originals are captured here, before Start may overwrite them, so the landscape branch
    /// restores the values the object started with.
    /// </summary>
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        originalSize = rectTransform.sizeDelta;
        originalScale = rectTransform.localScale;
        originalPosition =transform.position;
    }
    /// <summary>
    /// Portrait means strictly narrower than tall, e.g. 1080x1920, and a square screen takes the
    /// landscape branch. Rotating the screen later changes nothing, because this check runs only
    /// once.
    /// </summary>
    private void Start()
    {
        // If the window width is less than the height, it is in portrait mode
        if (Screen.width < Screen.height)
        {
            Debug.Log("Changing " + gameObject.name + " to mobile layout");
            transform.position = mobileLayout.position;
            rectTransform.sizeDelta = mobileLayout.sizeDelta;
            rectTransform.localScale = mobileLayout.localScale;
        }
        else
        {
            transform.position = originalPosition;
            rectTransform.sizeDelta = originalSize;
            rectTransform.localScale = originalScale;
        }
    }
}
