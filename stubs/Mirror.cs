// Stand-in for Mirror in host mode: the game server and the local player's client in one process; [Command] and [ClientRpc] methods run where they are called, [SyncVar] fields are plain fields.
using System;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute { }

    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer { get; internal set; }
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        internal static int port;

        // In one process a spawned object already stands on the client.
        public static void Spawn(GameObject obj) { }
        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);
    }

    public static class NetworkClient
    {
        public static bool isConnected { get; internal set; }
    }

    public static class NetworkTime
    {
        public static double time => Engine.now;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        bool clientStarted;

        ushort port => GetComponent<SimpleWeb.SimpleWebTransport>().port;

        void Awake()
        {
            singleton = this;
        }

        public void StartServer()
        {
            NetworkServer.active = true;
            NetworkServer.port = port;
            Debug.Log("Server listening on port " + port);
        }

        public void StartClient()
        {
            clientStarted = true;
        }

        // The client connects once the server listens on the transport's port.
        void Update()
        {
            if (!clientStarted || NetworkClient.isConnected || !NetworkServer.active || NetworkServer.port != port) return;
            NetworkClient.isConnected = true;
            AddPlayer(true);
        }

        /// <summary>The stand-in's own: the opponent's client connects; it leaves through NetworkServer.Destroy.</summary>
        public GameObject AddRemotePlayer() => AddPlayer(false);

        GameObject AddPlayer(bool local)
        {
            var player = Instantiate(playerPrefab);
            player.GetComponent<NetworkBehaviour>().isLocalPlayer = local;
            NetworkServer.Spawn(player);
            return player;
        }

        void OnDestroy()
        {
            NetworkServer.active = false;
            NetworkClient.isConnected = false;
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Component
    {
        public ushort port = 7778;
    }
}
