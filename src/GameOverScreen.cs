/*
 * Game-over panel reached through the static instance set in Awake. Show reveals the result with
 * the processing text and hides the leave button. Processed swaps them back, so the player can
 * only leave after that call; leaving reports status 0 through JSBridge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameOverScreen : MonoBehaviour
{
    public static GameOverScreen instance;
    public GameObject gameOverScreen;
    public TMP_Text winnerTxt;
    public GameObject processingText;
    public GameObject leaveButton;
    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        gameOverScreen.SetActive(false);

        leaveButton.GetComponent<Button>().onClick.AddListener(Leave);
    }
    void Leave()
    {
        JSBridge.instance.OnClose(0);
    }
    public void Show(bool won)
    {
        gameOverScreen.SetActive(true);     
        winnerTxt.text = won ? "You Won" : "You Lost";
        processingText.SetActive(true);
        leaveButton.SetActive(false);
    }

    public void Processed()
    {
        processingText.SetActive(false);
        leaveButton.SetActive(true);
    }
}
