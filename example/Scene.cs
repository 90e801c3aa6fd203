using Mirror;
using Mirror.SimpleWeb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Scene 0 as the Unity editor would have saved it: the objects and the inspector fields that the scripts read.
public static class Scene
{
    /// <summary>ClientKickstarter.start_on_dummy of the next build.</summary>
    public static bool dummy;

    /// <summary>Starts the web services' stand-in and points Constants at it.</summary>
    public static void StartServices()
    {
        string url = Stubs.Services.Start();
        Constants.MATCHMAKER_URL = url + "matchmaker/";
        Constants.API_URL = url + "api/";
        Constants.VALIDATOR_URL_PROD = url + "validator/";
        Constants.VALIDATOR_URL_DEV = url + "validatordev/";
    }

    /// <summary>The opponent's client connects and, as it would, takes the role the local player doesn't have.</summary>
    public static PlayerController Join()
    {
        var opponent = NetworkManager.singleton.AddRemotePlayer().GetComponent<PlayerController>();
        opponent.playerType = GameData.isMaster ? PlayerType.CLIENT : PlayerType.MASTER;
        return opponent;
    }

    static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent?.transform);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static void Box(GameObject go, float width, float height) => go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);

    static TMP_Text Text(string name, GameObject parent = null) => Make(name, parent).AddComponent<TMP_Text>();

    static Image Image(string name) => Make(name).AddComponent<Image>();

    static RectTransform Rect(GameObject go, float width, float height, float scale)
    {
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        rect.localScale = new Vector3(scale, scale, 1);
        return rect;
    }

    public static void Build()
    {
        var player = Make("Player");
        player.isPrefab = true;
        player.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
        Box(player, 0.8f, 0.6f);
        var controller = player.AddComponent<PlayerController>();
        var visual = Make("Visual", player);
        controller.rotateVisual = visual.transform;
        controller.masterVisual = Make("MasterVisual", visual);
        controller.clientVisual = Make("ClientVisual", visual);
        controller.masterVisual.SetActive(false);
        controller.clientVisual.SetActive(false);
        controller.jumpForce = 5;
        controller.jumpSfx = new AudioClip { name = "jump" };
        controller.scoreSfx = new AudioClip { name = "score" };
        controller.gameOverSfx = new AudioClip { name = "gameover" };

        var network = Make("NetworkManager");
        network.AddComponent<SimpleWebTransport>();
        network.AddComponent<NetworkManager>().playerPrefab = player;

        Make("ServerKickstarter").AddComponent<ServerKickstarter>();
        var client = Make("ClientKickstarter").AddComponent<ClientKickstarter>();
        client.start_on_dummy = dummy;
        client.loadingScreen = Make("LoadingScreen");
        client.txtLoadingStatus = Text("LoadingStatus", client.loadingScreen);
        client.helperScreen = Make("HelperScreen");
        client.helperScreen.SetActive(false);
        client.masterNameTxt = Text("MasterName");
        client.clientNameTxt = Text("ClientName");
        client.masterImage = Image("MasterImage");
        client.clientImage = Image("ClientImage");
        client.masterFrame = Image("MasterFrame");
        client.clientFrame = Image("ClientFrame");

        var gameOver = Make("GameOverScreen").AddComponent<GameOverScreen>();
        gameOver.gameOverScreen = Make("GameOverPanel");
        Rect(gameOver.gameOverScreen, 800, 400, 1);
        var mobileLayout = Rect(Make("MobileLayout"), 400, 800, 2);
        mobileLayout.position = new Vector3(0, 200, 0);
        gameOver.gameOverScreen.AddComponent<MobileLayoutChanger>().mobileLayout = mobileLayout;
        gameOver.winnerTxt = Text("WinnerText", gameOver.gameOverScreen);
        gameOver.processingText = Make("ProcessingText", gameOver.gameOverScreen);
        gameOver.processingText.AddComponent<CanvasGroup>();
        gameOver.processingText.AddComponent<CanvasGroupBlinker>();
        gameOver.leaveButton = Make("LeaveButton", gameOver.gameOverScreen);
        gameOver.leaveButton.AddComponent<Button>();
        Make("JSBridge").AddComponent<JSBridge>();

        var manager = Make("NetGameManager").AddComponent<NetGameManager>();
        manager.statusText = Text("Status");
        manager.gameOverScreen = gameOver;

        var pipe = Make("Pipe");
        pipe.isPrefab = true;
        pipe.AddComponent<Pipe>();
        Box(Make("Top", pipe, 0, 7.5f, "Pipe"), 1, 10);
        Box(Make("Bottom", pipe, 0, -7.5f, "Pipe"), 1, 10);
        Box(Make("Mid", pipe, 0, 0, "Mid"), 0.2f, 3);
        var levels = Make("LevelsManager").AddComponent<LevelsManager>();
        levels.pipePrefab = pipe;
        levels.pipeSpawnPoint = Make("PipeSpawnPoint", null, 10).transform;

        Box(Make("Ground", null, 0, -6.5f, "Pipe"), 40, 1);
        Box(Make("Ceiling", null, 0, 6.5f, "Pipe"), 40, 1);
    }
}
