/*
 * Runs two-player match flow on the server: it waits up to WAITING_TIME seconds for a second
 * PlayerController, counts down ten seconds, and then sets playerSpawned, which LevelsManager
 * waits on. When a winner is decided, GameOver acts only once: it sends the status and a winner
 * key to clients, raises OnGameEnded, and reports the result to a validator endpoint by HTTP GET
 * before quitting the application. Status text is set locally, mirrored to clients by RPC, and
 * frozen once gameOver is set. Other components read the static instance that Awake assigns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;

public class NetGameManager : NetworkBehaviour
{
    public Action OnGameEnded;
    public const int WAITING_TIME = 120;
    const int FINALIZE_ATTEMPTS = 3;
    public static NetGameManager instance;

    [SyncVar]
    public bool gameStarted;
    [SyncVar]
    public bool playerSpawned;
    [SyncVar]
    public int masterScore;
    [SyncVar]
    public int clientScore;
    PlayerType winner;
    public TMP_Text statusText;
    public GameOverScreen gameOverScreen;
    /// <summary>
    /// This timer counts down only while exactly one player is present and is never reset, so time
    /// spent waiting before a player leaves and rejoins still counts.
    /// </summary>
    float waitingTimer = WAITING_TIME;
    float gameTimer;
    [SyncVar]
    public bool gameOver;
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
    }

    void Update()
    {
        if(isServer) UpdateServer();
    }

    void UpdateServer()
    {
        var players = FindObjectsOfType<PlayerController>();
        if(!gameStarted)
        {
            // gameStarted stops a second countdown from starting, and StartGame exits on its own
            // if the player count drops back to one.
            if(players.Length > 1)
            {
                gameStarted = true;
                RpcSetGameStarted(true);
                StartCoroutine(StartGame());
            }
            else if(players.Length == 1)
            {
                if(waitingTimer > 0)
                {
                    waitingTimer -= Time.deltaTime;
                    SetStatusText("Waiting for another player...\nRemaining time: " + waitingTimer.ToString("F0") + " seconds");
                }
                else
                {
                    SetStatusText("Opponent abandoned the game");
                    GameOver(players[0].playerType);
                }
            }
        }
        else
        {
            if(players.Length == 1)
            {
                // A player who leaves during the countdown only returns the match to waiting; a
                // player who leaves after playerSpawned hands the win to the one who stays.
                if (playerSpawned) 
                {
                    SetStatusText("Opponent left the game");
                    GameOver(players[0].playerType);
                }
                else 
                {
                    // Clearing gameStarted lets the next second player restart the countdown.
                    gameStarted = false;
                    SetStatusText("Waiting for another player...");
                }
            }

            if (playerSpawned && !gameOver) 
            {
                gameTimer += Time.deltaTime;
            }
        }
    }

    [ClientRpc]
    void RpcSetGameStarted(bool started)
    {
        gameStarted = started;
    }

    void SetStatusText(string text)
    {
        // Once the game is over, the winner's text stays.
        if(!isServer || gameOver) return;
        statusText.text = text;
        RpcSetStatusText(text);
    }

    [ClientRpc]
    void RpcSetStatusText(string text)
    {
        statusText.text = text;
    }

    public IEnumerator StartGame()
    {
        var players = FindObjectsOfType<PlayerController>();

        // The player count is checked each second, so the countdown aborts if someone leaves, and
        // playerSpawned turns on one second before the text clears.
        var counter = 10;
        while (counter > 0) 
        { 
            if(FindObjectsOfType<PlayerController>().Length <= 1)
            {
                yield break;
            }
            SetStatusText("Game starts in " + counter);
            yield return new WaitForSeconds(1);
            counter--;
        }
        SetStatusText("Game Started");
        playerSpawned = true;
        yield return new WaitForSeconds(1);
        SetStatusText("");
    }

    public void GameOver(PlayerController player)
    {
        winner = player.playerType;
        GameOver(winner);
    }


    public void GameOver(PlayerType winner) 
    {
        if (gameOver) return;
        // MASTER is shown as player 1 and any other type as player 2.
        SetStatusText("Player " + (winner == PlayerType.MASTER ? "1" : "2") + " wins!");
        Debug.Log("Game Over " + winner);
        // gameOver is set after the status text because SetStatusText ignores every call once
        // gameOver is true.
        gameOver = true;
        // The master is the bet owner, anything else the client (joiner).
        var winnerKey = winner == PlayerType.MASTER ? "master" : "client";
        StartCoroutine(CoroutineGameOver(winnerKey));
        RpcGameOver(winnerKey);
        OnGameEnded?.Invoke();
    }

    [ClientRpc]
    void RpcGameOver(string winnerKey)
    {
        // Each client compares the key with its own role in GameData, so the same RPC shows a win
        // on one side and a loss on the other.
        var won = (winnerKey == "master" && GameData.isMaster || winnerKey == "client" && !GameData.isMaster);
        gameOverScreen.Show(won);
        OnGameEnded?.Invoke();
        Debug.Log("Game Over " + winnerKey);
    }

    IEnumerator CoroutineGameOver(string winnerKey)
    {
        
        // The owner is the winner when the key is master and the joiner otherwise, and the loser
        // fields take the opposite side.
        var winnerPublicKey = winnerKey == "master" ? GameData.betData.owner : GameData.betData.joiner;
        var winnerUsername = winnerKey == "master" ? GameData.betData.owner_id : GameData.betData.joiner_id;
        var gameId = GameData.betData.id;
        var wager = GameData.betData.wager;
        var masterScore = 0;
        var clientScore = 0;

        var data = new Dictionary<string, string>{
            { "gameAddress", GameData.address },
            { "winnerPublicKey", winnerPublicKey },
            { "winnerUsername", winnerUsername },
            { "wager", (wager * 1e8).ToString() },
            { "game_id", gameId.ToString() },
            { "loserUsername", winnerKey == "master" ? GameData.betData.joiner_id : GameData.betData.owner_id },
            { "masterScore", masterScore.ToString() },
            { "clientScore", clientScore.ToString() },
            { "masterId", GameData.betData.owner_id },
            { "clientId", GameData.betData.joiner_id },
        };
        // The query is built from the entries, each value URL-escaped, so a dictionary of a=1 and
        // b=2 gives ?a=1&b=2.
        var parameters = "?";
        foreach (var item in data)
        {
            parameters += item.Key + "=" + WWW.EscapeURL(item.Value) + "&";
        }
        // remove trailing '&'
        parameters = parameters.TrimEnd('&');
        var url = (GameData.isDev ? Constants.VALIDATOR_URL_DEV : Constants.VALIDATOR_URL_PROD) + "finalize" + parameters;
        Debug.Log("Finalizing game on " + url);
        WWW w = new WWW(url);
        yield return w;
        // A failed request is sent again, FINALIZE_ATTEMPTS times in all. Clients are told
        // processing finished only on a successful request; the server quits either way.
        for (var attempt = 1; w.error != null && attempt < FINALIZE_ATTEMPTS; attempt++)
        {
            Debug.LogError("Finalizing failed: " + w.error + ", retrying in 3 seconds...");
            yield return new WaitForSeconds(3);
            w = new WWW(url);
            yield return w;
        }
        if (w.error == null)
        {
            RpcProcessed();
            Debug.Log("Processed game, quitting in 10 seconds...");
        }
        else
        {
            Debug.LogError("Finalizing failed: " + w.error + ", quitting in 10 seconds...");
        }
        // The server quits after this wait whether finalizing succeeded or not.
        yield return new WaitForSeconds(10);
        Application.Quit();
    }

    [ClientRpc]
    void RpcProcessed()
    {
        gameOverScreen.Processed();
    }
}
