/*
 * Runs on the server only: once the match is running it spawns networked pipes at a fixed point
 * with a random vertical offset, widens their opening over time, and destroys pipes that have
 * passed a cutoff x. Pipes move themselves, so this class only creates, sets up and removes them,
 * keeping spawnedPipes in step with live pipes. Subscribing in Start relies on
 * NetGameManager.instance having been set in that manager's Awake, and after OnGameEnded both
 * spawning and removal stop.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class LevelsManager : NetworkBehaviour
{
    public GameObject pipePrefab;
    public Transform pipeSpawnPoint;
    public static float pipeMovingSpeed = 3;
    public float pipeVerticalOffsetRange = 1.8f;
    /// <summary>
    /// This is the time one pipe takes to travel distanceBetweenPipes, which keeps spawns evenly
    /// spaced; with 5 and 3 it is about 1.67 seconds.
    /// </summary>
    public float pipeSpawnInterval => distanceBetweenPipes / pipeMovingSpeed;
    public float distanceBetweenPipes = 5;
    public float pipeOpeningSpace = -1f;
    public float pipeDestroyDistance = -10f;

    float pipeSpawnTimer;

    public List<GameObject> spawnedPipes = new List<GameObject>();
    bool gameOver;

    void Start()
    {
        NetGameManager.instance.OnGameEnded += OnGameEnded;
    }

    private void OnDestroy()
    {
        NetGameManager.instance.OnGameEnded -= OnGameEnded;
    }

    void Update()
    {
        if(!isServer) return;
        if(!NetGameManager.instance.playerSpawned) return;
        if(gameOver) return;
        CheckAndRemovePipes();

        if(pipeSpawnTimer < pipeSpawnInterval)
        {
            pipeSpawnTimer += Time.deltaTime;
            // The opening grows by 1/120 per second of waiting, for example from -1 to 0 after two
            // minutes, and does not advance on the frame a pipe spawns.
            pipeOpeningSpace += Time.deltaTime / 120;
            return;
        }
        pipeSpawnTimer = 0f;
        SpawnPipe();
    }

    void CheckAndRemovePipes()
    {
        // The loop goes over a copy because matching pipes are removed from the list inside it.
        foreach (var spawnedPipe in spawnedPipes.ToArray())
        {
            if(spawnedPipe.transform.position.x < pipeDestroyDistance)
            {
                spawnedPipes.Remove(spawnedPipe);
                NetworkServer.Destroy(spawnedPipe);
            }
        }
    }

    void SpawnPipe()
    {
        var spawnPosition = pipeSpawnPoint.position;
        var randomVerticalOffset = UnityEngine.Random.Range(-pipeVerticalOffsetRange, pipeVerticalOffsetRange);
        var spawnVector = new Vector3(0, randomVerticalOffset, 0);
        var spawnedPipe = Instantiate(pipePrefab, spawnPosition + spawnVector, Quaternion.identity);
        NetworkServer.Spawn(spawnedPipe);
        // Setup runs after NetworkServer.Spawn so its RPC is sent for an object that clients
        // already have.
        spawnedPipe.GetComponent<Pipe>().Setup(pipeSpawnPoint.position.x, pipeOpeningSpace);

        spawnedPipes.Add(spawnedPipe);
    }

    void OnGameEnded()
    {
        gameOver = true;
    }
}
