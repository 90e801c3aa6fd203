/*
 * Exercises the game end to end as xunit facts: each test calls Start (or Play, which builds on
 * it), advances simulated 1/60 s frames with Run or FramesUntil, then asserts on network state, UI
 * text, spawned objects and captured console output. Start must come first, because it sets the
 * environment, the page URL and the services before the scene loads. The tests share static state:
 * the console, environment variables, screen size and singletons. That is why the assembly
 * attribute runs them one after another.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's jobs through scene 0 of example/, with the services' stand-in, in simulated time.
public class GameTests
{
    /// <summary>
    /// Query of the page URL; tests derive variants with string.Replace, such as user_id=2 to make
    /// the local player the joiner, or GAME9, which the fetch rejects.
    /// </summary>
    const string Url = "http://localhost/?id=7&ownerId=1&joinerId=2&address=GAME7&user_id=1&pubkey=PK1&wager=100&isDev=true";
    /// <summary>
    /// xunit builds a new instance per fact, so each test searches only the output written during
    /// its own run.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // The synchronized wrapper lets writes from any thread go into output without corrupting
        // it.
        Console.SetOut(TextWriter.Synchronized(output));
        // Error output goes to the same writer, so lines such as "Error fetching bet" can be found
        // in output.
        Console.SetError(Console.Out);
    }

    /// <summary>
    /// Order matters: environment variables and absoluteURL are set, then services started, then
    /// the scene loaded; tests call it again to restart under other settings.
    /// </summary>
    static void Start(string url = Url, string address = "GAME7", string isDev = "true")
    {
        Environment.SetEnvironmentVariable("GAME_ADDRESS", address);
        Environment.SetEnvironmentVariable("GAME_PORT", "7777");
        Environment.SetEnvironmentVariable("GAME_IS_DEV", isDev);
        Application.absoluteURL = url;
        Scene.StartServices();
        Engine.Load(Scene.Build);
    }

    // Runs frames of 1/60 s; false once the game quit.
    static bool Run(float seconds)
    {
        // Runs one frame per loop while frame is below seconds * 60, so Run(2) gives 120 frames;
        // it returns at once on the first frame that reports the game quit.
        for (int frame = 0; frame < seconds * 60; frame++)
            if (!Engine.Frame(1 / 60f)) return false;
        return true;
    }

    static int FramesUntil(Func<bool> condition)
    {
        int frames = 0;
        // The condition is checked before each frame, so the result is 0 if it already holds. The
        // cap of 100000 frames ends the loop if it never does. Engine.Frame's result is ignored
        // here, and tests divide the count by 60 to get seconds.
        for (; !condition() && frames < 100000; frames++) Engine.Frame(1 / 60f);
        return frames;
    }

    // Both players in, the countdown over.
    static PlayerController Play(string url = Url, string isDev = "true")
    {
        Start(url, isDev: isDev);
        // One second lets the local client connect before the second player joins.
        Run(1);
        Scene.Join();
        FramesUntil(() => NetGameManager.instance.playerSpawned);
        return PlayerController.localPlayer;
    }

    /// <summary>
    /// Single throws on zero or several matches, so a duplicate object fails the test.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>().Single();

    static string Status => NetGameManager.instance.statusText.text;

    [Fact]
    public void ServerStartsOnItsPortWithTheBetOfItsAddress()
    {
        // First run: address GAME7 fetches a bet, the server listens on GAME_PORT and the local
        // client connects.
        Start();
        Run(1);
        Assert.True(NetworkServer.active);
        Assert.Equal(7777, NetworkManager.singleton.GetComponent<SimpleWebTransport>().port);
        Assert.Equal("PK1", GameData.betData.owner);
        Assert.True(NetworkClient.isConnected);

        // A restart with address GAME9 fails the bet fetch and leaves the server inactive.
        Start(address: "GAME9");
        Run(1);
        Assert.False(NetworkServer.active);
        Assert.Contains("Error fetching bet", output.ToString());
    }

    [Fact]
    public void ClientConnectsShowsBothProfilesAndColoursFramesByRole()
    {
        Start();
        Run(1);
        var client = Find<ClientKickstarter>();
        Assert.Equal(PlayerType.MASTER, PlayerController.localPlayer.playerType);
        Assert.True(PlayerController.localPlayer.masterVisual.activeSelf);
        Assert.Equal("alice", client.masterNameTxt.text);
        Assert.Equal("bob", client.clientNameTxt.text);
        // Texture sizes tell the two loaded profile pictures apart.
        Assert.Equal(4, client.masterImage.sprite.texture.width);
        Assert.Equal(2, client.clientImage.sprite.texture.height);
        // After three more seconds the loading screen is gone and the helper screen shows; three
        // seconds later it hides again.
        Run(3);
        Assert.False(client.loadingScreen.activeSelf);
        Assert.Equal(Color.green, client.masterFrame.color);
        Assert.True(client.helperScreen.activeSelf);
        Run(3);
        Assert.False(client.helperScreen.activeSelf);

        // As user 2 the local player is the client, and the master frame turns red instead of
        // green.
        Start(Url.Replace("user_id=1", "user_id=2"));
        Run(4);
        Assert.Equal(PlayerType.CLIENT, PlayerController.localPlayer.playerType);
        Assert.True(PlayerController.localPlayer.clientVisual.activeSelf);
        Assert.Equal(Color.red, Find<ClientKickstarter>().masterFrame.color);
    }

    [Fact]
    public void ClientOfAnUnknownGameShowsTheErrorThenReloadsTheScene()
    {
        // GAME7 occurs only as the address value, so this makes the client ask for an unknown
        // game.
        Start(Url.Replace("GAME7", "GAME9"));
        Run(1);
        var client = Find<ClientKickstarter>();
        Assert.Equal("Server error 500", client.txtLoadingStatus.text);
        // The error stays shown for ten seconds before the retry message; three seconds later a
        // new ClientKickstarter proves the scene reloaded.
        Run(10);
        Assert.Equal("Connection failed. Retrying...", client.txtLoadingStatus.text);
        Run(3);
        Assert.NotSame(client, Find<ClientKickstarter>());
    }

    [Fact]
    public void MatchWaitsThenCountsDownToTheStart()
    {
        Start();
        Run(2);
        // 118 or 119 allows for how the 120 s waiting time rounds after two seconds.
        Assert.Matches(@"^Waiting for another player...\nRemaining time: 11[89] seconds$", Status);
        Scene.Join();
        Run(0.1f);
        Assert.Equal("Game starts in 10", Status);
        // The countdown shows 10 at once, 1 after nine seconds, and players spawn only when it
        // ends a second later.
        Run(9);
        Assert.Equal("Game starts in 1", Status);
        Assert.False(NetGameManager.instance.playerSpawned);
        Run(1);
        Assert.Equal("Game Started", Status);
        Assert.True(NetGameManager.instance.playerSpawned);
    }

    [Fact]
    public void OpponentLeavingDuringTheCountdownBringsBackWaitingAndAfterItLosesTheGame()
    {
        Start();
        Run(1);
        var opponent = Scene.Join();
        // Three seconds into the countdown the opponent is destroyed, which brings waiting back
        // and keeps gameStarted false.
        Run(3);
        NetworkServer.Destroy(opponent.gameObject);
        Run(2);
        Assert.StartsWith("Waiting for another player...", Status);
        Assert.False(NetGameManager.instance.gameStarted);

        opponent = Scene.Join();
        FramesUntil(() => NetGameManager.instance.playerSpawned);
        NetworkServer.Destroy(opponent.gameObject);
        // Once the game has started, losing the opponent gives player 1 the win within 1.1 s.
        Run(1.1f);
        Assert.Equal("Player 1 wins!", Status);
        Assert.Equal("You Won", NetGameManager.instance.gameOverScreen.winnerTxt.text);
    }

    [Fact]
    public void LonePlayerWinsWhenNobodyJoinsIn120Seconds()
    {
        Start();
        // 119 s is not yet over and 121 s is, which brackets the 120 s limit.
        Run(119);
        Assert.False(NetGameManager.instance.gameOver);
        Run(2);
        Assert.Equal("Player 1 wins!", Status);
        Assert.Equal("You Won", NetGameManager.instance.gameOverScreen.winnerTxt.text);
    }

    [Fact]
    public void PipesSpawnInTurnMoveLeftGoPastTheEdgeAndStopAtGameOver()
    {
        Start();
        Run(1);
        PlayerController.localPlayer.transform.position = new Vector3(-100, 0, 0); // out of the pipes' and the ground's way
        Scene.Join();
        var levels = Find<LevelsManager>();
        FramesUntil(() => NetGameManager.instance.playerSpawned);
        Assert.Empty(levels.spawnedPipes);

        // The first pipe must appear within 0.05 s (three frames) of pipeSpawnInterval after the
        // start.
        Assert.InRange(FramesUntil(() => levels.spawnedPipes.Count == 1) / 60f, levels.pipeSpawnInterval - 0.05f, levels.pipeSpawnInterval + 0.05f);
        var pipe = levels.spawnedPipes[0].transform;
        // Children 0 and 1 sit 7.5 plus pipeOpeningSpace above and below the pipe's root, to three
        // decimals.
        Assert.Equal(7.5f + levels.pipeOpeningSpace, pipe.GetChild(0).position.y - pipe.position.y, 3);
        Assert.Equal(-7.5f - levels.pipeOpeningSpace, pipe.GetChild(1).position.y - pipe.position.y, 3);
        float x = pipe.position.x;
        Run(1);
        // One second moves the pipe left by pipeMovingSpeed, so that value is units per second.
        Assert.Equal(x - LevelsManager.pipeMovingSpeed, pipe.position.x, 3);
        // The +1 adds back the Run(1) spent since the first spawn.
        Assert.InRange(FramesUntil(() => levels.spawnedPipes.Count == 2) / 60f + 1, levels.pipeSpawnInterval - 0.05f, levels.pipeSpawnInterval + 0.05f);

        FramesUntil(() => pipe.position.x < levels.pipeDestroyDistance);
        // A tenth of a second after passing pipeDestroyDistance, the pipe has left the list and
        // the scene.
        Run(0.1f);
        Assert.DoesNotContain(pipe.gameObject, levels.spawnedPipes);
        Assert.DoesNotContain(pipe.GetComponent<Pipe>(), UnityEngine.Object.FindObjectsOfType<Pipe>());

        PlayerController.localPlayer.transform.position = new Vector3(0, -6, 0); // onto the ground
        Run(0.1f);
        Assert.True(NetGameManager.instance.gameOver);
        // Snapshots of the list and of x positions show that no pipe spawns or moves after game
        // over.
        var pipes = levels.spawnedPipes.ToArray();
        var positions = pipes.Select(p => p.transform.position.x).ToArray();
        Run(3);
        Assert.Equal(pipes, levels.spawnedPipes);
        Assert.Equal(positions, pipes.Select(p => p.transform.position.x));
    }

    [Fact]
    public void PlayerIsFrozenUntilPlayJumpsTiltsScoresAndLosesOnAPipe()
    {
        Start(Url.Replace("user_id=1", "user_id=2"));
        Run(1);
        var player = PlayerController.localPlayer;
        var body = player.GetComponent<Rigidbody2D>();
        Scene.Join();
        Run(5);
        // Before the countdown ends the player is not moved by gravity.
        Assert.Equal(0, player.transform.position.y);
        FramesUntil(() => NetGameManager.instance.playerSpawned);
        Run(0.2f);

        Input.Press(KeyCode.Space);
        Run(1 / 60f);
        // A jump sets the vertical velocity to exactly jumpForce.
        Assert.Equal(player.jumpForce, body.velocity.y);
        Input.PressMouseButton(0);
        Run(1 / 60f);
        // A click one frame later does not restore jumpForce, and the sprite child tilts upward;
        // 0.2 s later a click jumps again.
        Assert.True(body.velocity.y < player.jumpForce);
        Assert.True(player.transform.GetChild(0).rotation.eulerAngles.z > 0);
        Run(0.2f);
        Input.PressMouseButton(0);
        Run(1 / 60f);
        Assert.Equal(player.jumpForce, body.velocity.y);

        var levels = Find<LevelsManager>();
        FramesUntil(() => levels.spawnedPipes.Count == 1);
        var pipe = levels.spawnedPipes[0].transform;
        // Child 2 of a pipe counts a point; touching child 0 ends the game against the local
        // player 2.
        player.transform.position = pipe.GetChild(2).position;
        Run(1 / 60f);
        Assert.Contains("Scored", output.ToString());
        player.transform.position = pipe.GetChild(0).position;
        Run(1 / 60f);
        Assert.Equal("Player 1 wins!", Status);
        Assert.Equal("You Lost", NetGameManager.instance.gameOverScreen.winnerTxt.text);
    }

    [Fact]
    public void GameOverSettlesTheBetShowsTheLeaveButtonAndQuits10sLater()
    {
        Play();
        FramesUntil(() => NetGameManager.instance.gameOver); // the bird falls onto the ground
        var screen = NetGameManager.instance.gameOverScreen;
        Assert.Equal("Player 2 wins!", Status);
        Assert.Equal("You Lost", screen.winnerTxt.text);
        Assert.True(screen.processingText.activeSelf);
        Assert.False(screen.leaveButton.activeSelf);
        // The settlement request completes one frame after game over, then the leave button
        // replaces the processing text.
        Assert.True(Run(1 / 60f));
        // Each entry of finalized records the query sent to the validator and the reply.
        Assert.Equal("validator dev: ?gameAddress=GAME7&winnerPublicKey=PK2&winnerUsername=2&wager=50000000&game_id=7"
            + "&loserUsername=1&masterScore=0&clientScore=0&masterId=1&clientId=2 -> ok", Stubs.Services.finalized.Last());
        Assert.False(screen.processingText.activeSelf);
        Assert.True(screen.leaveButton.activeSelf);
        // The game quits between 9.9 and 10.1 seconds after settlement.
        Assert.True(Run(9.9f));
        Assert.False(Run(0.2f));
    }

    [Fact]
    public void RefusedSettlementIsTriedThreeTimesLeavesTheLeaveButtonHiddenAndQuits()
    {
        // isDev is false in both the URL and the environment, so the prod validator is used.
        Play(Url.Replace("isDev=true", "isDev=false"), "false");
        // A wager of 1 makes the validator refuse with "wager is not the bet's".
        GameData.betData.wager = 1;
        int requests = Stubs.Services.finalized.Count;
        FramesUntil(() => NetGameManager.instance.gameOver);
        // All three attempts happen within 15.5 s while the game keeps running; it quits within
        // the next second.
        Assert.True(Run(15.5f));
        Assert.Equal(requests + 3, Stubs.Services.finalized.Count);
        Assert.StartsWith("validator prod: ", Stubs.Services.finalized.Last());
        Assert.EndsWith("-> wager is not the bet's", Stubs.Services.finalized.Last());
        Assert.False(NetGameManager.instance.gameOverScreen.leaveButton.activeSelf);
        Assert.DoesNotContain("Processed game", output.ToString());
        Assert.False(Run(1));
    }

    [Fact]
    public void LeaveButtonTellsThePageTheGameClosed()
    {
        Start();
        Run(0.1f);
        // Invoking onClick directly skips input handling; the page message is written to the
        // console.
        GameOverScreen.instance.leaveButton.GetComponent<Button>().onClick.Invoke();
        Assert.Contains("sendMessageToReact({\"type\": \"gameClose\", \"status\": 0})", output.ToString());
    }

    [Fact]
    public void HeldTouchButtonRepeatsItsActionEveryQuarterSecond()
    {
        ButtonSet set = null;
        Engine.Load(() =>
        {
            set = new GameObject("ButtonSet").AddComponent<ButtonSet>();
            set.btnUp = new GameObject("Up").AddComponent<EventTrigger>();
            set.btnLeft = new GameObject("Left").AddComponent<EventTrigger>();
            set.btnRight = new GameObject("Right").AddComponent<EventTrigger>();
            set.btnDown = new GameObject("Down").AddComponent<EventTrigger>();
        });
        int presses = 0;
        ButtonSet.OnLeft = () => presses++;
        Run(0.1f);
        // Pointer down fires once at once, and each 0.3 s of holding adds one repeat at the
        // quarter-second rate. After pointer up, nothing more fires.
        set.btnLeft.OnPointerDown(new PointerEventData());
        Assert.Equal(1, presses);
        Run(0.3f);
        Assert.Equal(2, presses);
        Run(0.3f);
        Assert.Equal(3, presses);
        set.btnLeft.OnPointerUp(new PointerEventData());
        Run(1);
        Assert.Equal(3, presses);
    }

    [Fact]
    public void UiHelpersBlinkMirrorAndDestroy()
    {
        CanvasGroup slow = null, fast = null;
        GameObject source = null, target = null;
        Engine.Load(() =>
        {
            slow = new GameObject("Slow").AddComponent<CanvasGroup>();
            slow.gameObject.AddComponent<CanvasGroupBlinker>();
            fast = new GameObject("Fast").AddComponent<CanvasGroup>();
            fast.gameObject.AddComponent<CanvasGroupBlinker>().speed = 2;
            var mirror = new GameObject("Mirror").AddComponent<ObjectMirror>();
            mirror.source = (source = new GameObject("Source")).transform;
            mirror.target = (target = new GameObject("Target")).transform;
            new GameObject("Doomed").AddComponent<DestroyAfterTime>().timer = 1;
        });
        Run(1);
        float fastAfterOneSecond = fast.alpha;
        Assert.Single(UnityEngine.Object.FindObjectsOfType<DestroyAfterTime>());
        source.SetActive(false);
        Run(1);
        // Speed 2 after one second equals speed 1 after two, so alpha depends on speed times time.
        Assert.Equal(fastAfterOneSecond, slow.alpha, 2);
        Assert.False(target.activeSelf);
        // The timer of 1 s removes the object between the first and second second.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<DestroyAfterTime>());
        // Over 300 frames (five seconds) the blinking alpha stays between 0.5 and 1.
        for (int frame = 0; frame < 300; frame++, Run(1 / 60f)) Assert.InRange(fast.alpha, 0.5f, 1f);
        source.SetActive(true);
        // The target follows the source's active state within one frame.
        Run(1 / 60f);
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void GameOverPanelTakesTheMobileLayoutOnAPortraitScreen()
    {
        (Screen.width, Screen.height) = (1080, 1920);
        // A portrait screen gives the panel a height of 800 at y 200, against 400 at y 0 on
        // landscape.
        Start();
        Run(0.1f);
        var panel = (RectTransform)GameOverScreen.instance.gameOverScreen.transform;
        Assert.Equal(800, panel.sizeDelta.y);
        Assert.Equal(200, panel.position.y);
        (Screen.width, Screen.height) = (1920, 1080);
        Start();
        Run(0.1f);
        panel = (RectTransform)GameOverScreen.instance.gameOverScreen.transform;
        Assert.Equal(400, panel.sizeDelta.y);
        Assert.Equal(0, panel.position.y);
    }
}
