/*
 * Holds the serializable JSON shapes, the service base addresses and the match state shared
 * through static fields. ClientKickstarter fills GameData from the page URL or from DummyData, and
 * other code reads it, for example isMaster to choose the local player's role.
 */
using UnityEngine;

[System.Serializable]
public class Submission
{
    public string gameAddress;
    public string game_id;
    public string playerType;
    public string username;
    public string winner;
    public int score;
    public Leaderboard leaderboard;
    public string publicKey;
    public int wager;
}

[System.Serializable]
public class Leaderboard
{
    public string master;
    public string client;
}

[System.Serializable]
public class Bet
{
    public string id;
    public string address;
    public string owner;
    public string owner_id;
    public string joiner;
    public string joiner_id;
    public float wager;
}
public static class Constants
{
    public static string VALIDATOR_URL_PROD = "https://validator.arena.example/";
    public static string VALIDATOR_URL_DEV = "https://validatordev.arena.example/";
    public static string MATCHMAKER_URL = "https://matchmaker.arena.example/";
    public static string API_URL = "https://api.arena.example/v1/";
    public static string GAME_NAME = "flappy";
}
public static class GameData
{
    public static Bet betData;
    public static string id = "";
    public static string ownerId = "";
    public static string joinerId = "";
    public static string address = "";
    public static int port = 5000;
    public static string user_id = "";
    public static string pubkey = "";
    public static int wager = 0;
    public static bool isDev = false;
    /// <summary>
    /// Recomputed on every read, so it follows any later change to either id.
    /// </summary>
    public static bool isMaster => ownerId == user_id;
    /// <summary>
    /// With the default user_id of 1 the local player matches ownerId "1" and so is the master;
    /// passing 2 matches joinerId and makes it the client.
    /// </summary>
    public static void DummyData(int user_id = 1)
    {
        address = "DUMMY_GAME_ADDRESS";
        id = Constants.GAME_NAME;
        ownerId = "1";
        joinerId = "2";

        GameData.user_id = user_id.ToString();
        pubkey = user_id.ToString();

        wager = 100;
    }
}
