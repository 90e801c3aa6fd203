/*
 * Moves a networked pipe left by computing its x from the shared network clock, so server and
 * clients place it the same way without syncing position each frame. The server calls Setup right
 * after spawning, and each peer applies the gap by shifting the two child parts apart. Movement
 * stops when OnGameEnded fires.
 */
using Mirror;
using UnityEngine;

public class Pipe : NetworkBehaviour
{
    [SyncVar]
    public double startedTime;
    [SyncVar]
    public float startedX;

    bool gameOver;
    void Start()
    {
        NetGameManager.instance.OnGameEnded += OnGameEnded;
    }

    private void OnDestroy()
    {
        NetGameManager.instance.OnGameEnded -= OnGameEnded;
    }

    void OnGameEnded()
    {
        gameOver = true;
    }

    public void Setup(float _startedX, float spaceBetween)
    {
        if(!isServer)
        {
            Debug.Log("Forbidden to run not on server");
            return;
        }
        startedTime = NetworkTime.time;
        startedX = _startedX;
        SetInnerSpace(spaceBetween);
        RpcSetup(_startedX, spaceBetween);
    }

    [ClientRpc]
    void RpcSetup(float _startedX, float spaceBetween)
    {
        // Runs on a host's own client too, where Setup already shifted the children.
        if (!isServer) SetInnerSpace(spaceBetween);
    }

    void SetInnerSpace(float space)
    {
        // Two children are expected, the upper one first; each moves by space, so the gap changes
        // by twice space, and a negative value narrows it.
        var topPipe = transform.GetChild(0);
        var botPipe = transform.GetChild(1);
        topPipe.position += new Vector3(0, space, 0);
        botPipe.position -= new Vector3(0, space, 0);
    }

    void Update()
    {
        if(gameOver) return;
        // startedTime lies in the past, so timeDiff is negative and x decreases: two seconds after
        // start at speed 3 the pipe sits 6 units left of startedX.
        var timeDiff = startedTime - NetworkTime.time;
        var movedByTime = LevelsManager.pipeMovingSpeed * (float)timeDiff;
        var newX = startedX + movedByTime;

        transform.position = new Vector3(newX, transform.position.y, transform.position.z);
    }
}
