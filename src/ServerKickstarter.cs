using System;
using System.Collections;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;
using UnityEngine.Networking;

public class ServerKickstarter : MonoBehaviour
{
    void Start()
    {
        // The matchmaker launches the game server with these; without GAME_ADDRESS this process is no server.
        string address = Environment.GetEnvironmentVariable("GAME_ADDRESS");
        if (string.IsNullOrEmpty(address))
            return;
        GameData.address = address;
        GameData.port = int.Parse(Environment.GetEnvironmentVariable("GAME_PORT"));
        GameData.isDev = Environment.GetEnvironmentVariable("GAME_IS_DEV") == "true";
        StartCoroutine(CoroutineStartServer());
    }

    IEnumerator CoroutineStartServer()
    {
        using UnityWebRequest betReq = UnityWebRequest.Get(Constants.API_URL + "get_bet_by_address.php?address=" + GameData.address);
        yield return betReq.SendWebRequest();

        if (betReq.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Error fetching bet: {betReq.error}");
            yield break;
        }

        GameData.betData = JsonUtility.FromJson<Bet>(betReq.downloadHandler.text);
        NetworkManager.singleton.GetComponent<SimpleWebTransport>().port = (ushort)GameData.port;
        NetworkManager.singleton.StartServer();
    }
}
