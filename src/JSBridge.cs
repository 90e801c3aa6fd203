/*
 * Exposes a static instance whose OnClose builds a gameClose JSON message with the given status
 * and passes it to a JavaScript function on the page through Application.ExternalCall.
 */
using UnityEngine;

public class JSBridge : MonoBehaviour
{
    public static JSBridge instance;
    private void Awake()
    {
        instance = this;
    }    
    public void OnClose(int status)
    {
        string message = "{\"type\": \"gameClose\", \"status\": " + status + "}";
        Application.ExternalCall("sendMessageToReact", message);
    }
}
