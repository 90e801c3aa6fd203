/*
 * Starts a networked match from the page URL's query parameters. Start copies them into GameData
 * and runs two coroutines. One looks up the game port, starts the Mirror client and fills in the
 * player names, pictures and frame colours. The other reloads the first scene if no
 * PlayerController exists after 10 seconds. With start_on_dummy set, the URL is skipped and the
 * client connects using DummyData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;
using Mirror.SimpleWeb;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
/// <summary>
/// JsonUtility fills fields by matching names, so these field names must match the keys of the
/// profile response.
/// </summary>
[Serializable]
public class UserProfile
{
    public string id;
    public string username;
    public string bio;
    public string x_profile_url;
}
public class ClientKickstarter : MonoBehaviour
{
    public static Event onGameStarted;

    public bool start_on_dummy;
    public GameObject loadingScreen, helperScreen;
    public TMP_Text txtLoadingStatus;
    public Image masterImage, clientImage;
    public TMP_Text masterNameTxt, clientNameTxt;
    public Image masterFrame;
    public Image clientFrame;
    public Color playerColor = Color.green;
    public Color enemyColor = Color.red;

    private bool isReconnecting = false;
    private const float RECONNECT_DELAY = 3f;
    /// <summary>
    /// With a limit of 1 the connect loop makes a single attempt: a failure raises the counter to
    /// 1, which skips the reconnect message and delay and ends the loop.
    /// </summary>
    private const int MAX_RECONNECT_ATTEMPTS = 1;
    private int reconnectAttempts = 0;   

    void Start()
    {
        if (start_on_dummy)
        {
            StartCoroutine(startTest());
            return;
        }
        string url = Application.absoluteURL;
        GameData.id = GetQueryParam(url, "id");
        GameData.ownerId = GetQueryParam(url, "ownerId");
        GameData.joinerId = GetQueryParam(url, "joinerId");
        GameData.address = GetQueryParam(url, "address");
        GameData.user_id = GetQueryParam(url, "user_id");
        GameData.pubkey = GetQueryParam(url, "pubkey");
        // int.Parse throws if wager is absent (GetQueryParam returns null) or not numeric, which
        // stops Start before either coroutine begins.
        GameData.wager = int.Parse(GetQueryParam(url, "wager"));
        GameData.isDev = GetQueryParam(url, "isDev") == "true";
        StartCoroutine(CoroutineUpdateGameData());
        StartCoroutine(CoroutineKickstarterWatcher());
    }

    private void Update()
    {
    }

    /// <summary>
    /// The port goes into GameData only, not onto the transport, before DummyData fills the ids and
    /// the client starts.
    /// </summary>
    IEnumerator startTest(int user_id = 1)
    {
        WWW www = new WWW($"{Constants.MATCHMAKER_URL}getGamePort?address={GameData.address}&gameName={Constants.GAME_NAME}&isDev={(GameData.isDev ? "true" : "false")}");
        yield return www;
        Debug.Log("test port: " + www.text);
        GameData.port = int.Parse(www.text);
        GameData.DummyData(user_id);
        NetworkManager.singleton.StartClient();
    }

    IEnumerator CoroutineKickstarterWatcher()
    {
        yield return new WaitForSeconds(10);

        // Any PlayerController counts as a successful connection; if there is none after 10 s,
        // scene 0 is reloaded, which runs Start again.
        if (FindObjectsOfType<PlayerController>().Length == 0)
        {
            txtLoadingStatus.text = "Connection failed. Retrying...";
            yield return new WaitForSeconds(3);
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }
        else
        {
            loadingScreen.SetActive(false);
        }       
    }

    IEnumerator CoroutineUpdateGameData()
    {
        loadingScreen.SetActive(true);
        txtLoadingStatus.text = "Connecting...";
        reconnectAttempts = 0;
        // The loop also stops once the client is connected, so a success during an attempt ends
        // the retrying.
        while (reconnectAttempts < MAX_RECONNECT_ATTEMPTS && !NetworkClient.isConnected)
        { 
            WWW www = new WWW($"{Constants.MATCHMAKER_URL}getGamePort?address={GameData.address}&gameName={Constants.GAME_NAME}&isDev={(GameData.isDev ? "true" : "false")}");
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                GameData.port = int.Parse(www.text);
                // The transport gets the port before StartClient so that the client connects to
                // the port the matchmaker returned.
                NetworkManager.singleton.GetComponent<SimpleWebTransport>().port = (ushort)GameData.port;

                NetworkManager.singleton.StartClient();

                // Start both requests
                using UnityWebRequest ownerDataReq = UnityWebRequest.Get(Constants.API_URL + "get_user_by_id.php?id=" + GameData.ownerId);
                using UnityWebRequest joinerDataReq = UnityWebRequest.Get(Constants.API_URL + "get_user_by_id.php?id=" + GameData.joinerId);

                // Each request is sent and awaited in turn, so the joiner's request starts only
                // after the owner's has completed.
                yield return ownerDataReq.SendWebRequest();
                yield return joinerDataReq.SendWebRequest();

                // Check for any errors
                if (ownerDataReq.result != UnityWebRequest.Result.Success || joinerDataReq.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Error fetching data: {ownerDataReq.error}, {joinerDataReq.error}");
                    // This break leaves the whole retry loop, not just this attempt, so execution
                    // goes straight to hiding the loading screen.
                    break;
                }

                // Parse the JSON response
                try
                {
                    UserProfile ownerData = JsonUtility.FromJson<UserProfile>(ownerDataReq.downloadHandler.text);
                    UserProfile joinerData = JsonUtility.FromJson<UserProfile>(joinerDataReq.downloadHandler.text);

                    // Set the UI text
                    masterNameTxt.text = ownerData.username;
                    clientNameTxt.text = joinerData.username;

                    // Load profile images
                    StartCoroutine(LoadProfileImage(ownerData.x_profile_url, masterImage));
                    StartCoroutine(LoadProfileImage(joinerData.x_profile_url, clientImage));
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error fetching data: {e.Message}");
                    break;
                }
                // After the profiles load, the code waits 3 s and then polls every frame for up to
                // 10 s; on timeout only the status text changes before the inner loop exits.
                yield return new WaitForSeconds(3);
                float connectionTimeout = 10f; 
                float startTime = Time.time;

                while (!NetworkClient.isConnected)
                {
                    if (Time.time - startTime > connectionTimeout)
                    {
                        txtLoadingStatus.text = "Connection failed. Please try again later.";
                        break;
                    }
                    yield return null;
                }
            }
            else
            {
                txtLoadingStatus.text = "Server error 500";
            }
            // Reached after every attempt, including one whose port lookup failed, so both kinds
            // of failure count against the limit.
            if (!NetworkClient.isConnected)
            {
                reconnectAttempts++;
                if (reconnectAttempts < MAX_RECONNECT_ATTEMPTS)
                {
                    txtLoadingStatus.text = $"Reconnecting... Attempt {reconnectAttempts}/{MAX_RECONNECT_ATTEMPTS}";
                    yield return new WaitForSeconds(RECONNECT_DELAY);
                }
            }
        }

        loadingScreen.SetActive(false);

        // The local player's frame gets playerColor; with the default colours, for example, a
        // joiner sees clientFrame in green and masterFrame in red.
        if(masterFrame != null)
        {
            if (GameData.isMaster)
            {
                masterFrame.color = playerColor;
                clientFrame.color = enemyColor;
            }
            else
            {
                masterFrame.color = enemyColor;
                clientFrame.color = playerColor;
            }
        }

        if (helperScreen != null)
        {
            helperScreen.SetActive(true);
        }
        // The helper screen stays visible for 3 s after the loading screen hides.
        yield return new WaitForSeconds(3);
        if (helperScreen != null)
        {
            helperScreen.SetActive(false);
        }
    }

    private IEnumerator LoadProfileImage(string url, Image imageComponent)
    {
        using UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(url);
        yield return imageRequest.SendWebRequest();

        if (imageRequest.result == UnityWebRequest.Result.Success)
        {
            Texture2D texture = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            imageComponent.sprite = sprite;
        }
        else
        {
            Debug.LogError($"Error loading image from {url}: {imageRequest.error}");
        }
    }

    /// <summary>
    /// Takes the text after the first '?' and splits it on '&amp;' and then '='. For example, for
    /// ...?id=7&amp;wager=100 the key wager yields "100". Values come back without URL decoding,
    /// and a pair with no '=' or with several is skipped. A missing key, or a URL without '?',
    /// gives null.
    /// </summary>
    private string GetQueryParam(string url, string key)
    {
        if (!url.Contains("?"))
            return null;

        string[] parts = url.Split('?')[1].Split('&'); // Split by "&" to get all key=value pairs

        foreach (string part in parts)
        {
            string[] keyValue = part.Split('='); // Split "key=value" into [key, value]

            if (keyValue.Length == 2 && keyValue[0] == key)
                return keyValue[1]; // Return the value if the key matches
        }

        return null; // Key not found
    }
}
