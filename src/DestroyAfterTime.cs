/*
 * Counts timer down every frame and, once it is no longer positive, removes this object with
 * NetworkServer.Destroy; the default of 2 gives about two seconds.
 */
using UnityEngine;
using Mirror;

public class DestroyAfterTime : MonoBehaviour
{
    public float timer = 2;

    void Start()
    {
            
    }

    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
