/*
 * Controls one player in a Mirror match. The local player takes MASTER or CLIENT from GameData and
 * sends it to the server. The server stores the role in a SyncVar whose hook, along with an RPC,
 * switches the visuals on every copy. Only the local player, between NetGameManager reporting a
 * spawn and game over, gets free physics, reads space or left click, and turns queued jumps into
 * upward velocity at most once per jumpInterval. A Pipe hit is reported to NetGameManager on the
 * server.
 */
using UnityEngine;
using Mirror;
using System;

public class PlayerController : NetworkBehaviour
{
    [SyncVar]
    public float yVelocity;
    [SyncVar(hook = nameof(OnPlayerTypeChanged))]
    public string playerTypeString;

    float jumpTimer;
    public Transform rotateVisual;

    public float gravity = -9;
    public float movingSpeed = 1;
    public float jumpForce = 1;
    public float jumpInterval = 0.1f;
    public float rotateIntensity = 10;
    public bool queueJump = false;

    public PlayerType playerType;

    public GameObject masterVisual, clientVisual;

    public static PlayerController localPlayer;

    [Header("SFX")]
    public AudioClip scoreSfx;
    public AudioClip jumpSfx;
    public AudioClip gameOverSfx;

    Rigidbody2D rb;
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }
    private void Start()
    {
        if (isLocalPlayer)
        {
            // Each machine derives its own role from GameData, so the two players get different
            // roles only if their user_id values match different ids.
            SetPlayerType(GameData.isMaster ? PlayerType.MASTER : PlayerType.CLIENT);
            localPlayer = this;
        }
    }

    /// <summary>
    /// On the host the server copy is updated directly; a client sends CmdSetPlayerType, which runs
    /// the same three steps on the server.
    /// </summary>
    private void SetPlayerType(PlayerType type)
    {
        if (isServer)
        {
            // Directly update and trigger RPC on the server
            playerTypeString = type.ToString();
            ApplyPlayerType(type);
            RpcSetPlayerType(type);
        }
        else
        {
            // Send command to the server
            CmdSetPlayerType(type);
        }
    }

    [ClientRpc]
    void RpcSetPlayerType(PlayerType type)
    {
        ApplyPlayerType(type);
    }

    [Command]
    void CmdSetPlayerType(PlayerType type)
    {
        playerTypeString = type.ToString();
        ApplyPlayerType(type);
        RpcSetPlayerType(type);
    }

    void ApplyPlayerType(PlayerType type)
    {
        playerType = type;
        if (type == PlayerType.MASTER)
        {
            masterVisual.SetActive(true);
            clientVisual.SetActive(false);
        }
        else
        {
            masterVisual.SetActive(false);
            clientVisual.SetActive(true);
        }
    }
    void OnPlayerTypeChanged(string oldVal, string newVal)
    {
        // Enum.Parse throws on text that names no PlayerType member.
        playerType = (PlayerType)Enum.Parse(typeof(PlayerType), newVal);
        ApplyPlayerType(playerType);
    }

    private void Update()
    {
        // Non-local copies, and the local one before spawn or after game over, keep Y position and
        // rotation frozen.
        if(!NetGameManager.instance.playerSpawned|| NetGameManager.instance.gameOver || !isLocalPlayer)
        {
            rb.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            return;
        }
        rb.constraints = RigidbodyConstraints2D.None;

        HandleRotation();

        if (isLocalPlayer)
        {
            HandleKeyboardInput();
            HandleMouseInput();
        }
        if (isLocalPlayer)
        {
            HandleJump();
            HandleMovement();
        }
    }

    void HandleKeyboardInput()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            OnJumpClicked();
        }
    }

    void HandleMouseInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            OnJumpClicked();
        }
    }

    /// <summary>
    /// Sets queueJump locally, which is the flag HandleJump reads; on a client the command also
    /// sets it on the server's copy.
    /// </summary>
    public void OnJumpClicked()
    {
        if (isServer)
        {
            queueJump = true;
        }
        else
        {
            CmdOnJumpClicked();
            queueJump = true;
        }
    }

    [Command]
    void CmdOnJumpClicked()
    {
        queueJump = true;
    }

    void HandleMovement()
    {

    }

    void HandleRotation()
    {
        // The tilt follows vertical speed: with rotateIntensity 10, falling at 2 units/s gives -20
        // degrees.
        rotateVisual.rotation = Quaternion.Euler(0, 0, rb.velocity.y * rotateIntensity);
    }

    void HandleJump()
    {
        // The frame in which the timer reaches the interval still returns, so a queued jump fires
        // on the following frame. A click during the wait stays queued and fires once the wait is
        // over.
        if (jumpTimer < jumpInterval)
        {
            jumpTimer += Time.deltaTime;
            return;
        }

        if (queueJump && jumpTimer >= jumpInterval)
        {
            jumpTimer = 0;
            queueJump = false; // Reset the queueJump flag after processing
            Jump();
        }
    }

    void Jump()
    {
        Debug.Log("Jumped at " + NetworkTime.time);
        // Replaces the vertical velocity rather than adding to it, so each jump starts at the same
        // upward speed whatever the fall speed; horizontal velocity is kept.
        rb.velocity = new Vector2(rb.velocity.x, jumpForce);
        AudioSource.PlayClipAtPoint(jumpSfx, transform.position);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only the local player's collisions count, so each hit is reported once, by the machine
        // that owns that player.
        if (!isLocalPlayer)
            return;

        if (other.gameObject.CompareTag("Pipe"))
        {
            Debug.Log("Collided with pipe");
            // GameOver receives the opposite of this player's type, so a MASTER hitting a pipe
            // passes CLIENT.
            if (isServer)
            {
                // Directly update and trigger RPC on the server
                NetGameManager.instance.GameOver(playerType == PlayerType.MASTER ? PlayerType.CLIENT : PlayerType.MASTER);
            }
            else
            {
                CmdGameOver();                
            }
            AudioSource.PlayClipAtPoint(gameOverSfx, transform.position);
        }
        else if (other.gameObject.CompareTag("Mid"))
        {
            // A Mid trigger only plays the score sound; no score value changes in this class.
            Debug.Log("Scored");
            AudioSource.PlayClipAtPoint(scoreSfx, transform.position);
        }    
    }

    [Command]
    void CmdGameOver()
    {
        NetGameManager.instance.GameOver(playerType == PlayerType.MASTER ? PlayerType.CLIENT : PlayerType.MASTER);
    }
}
