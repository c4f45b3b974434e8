/*
 * Runs one level: Awake finds the player, spawn, goal, boss and main camera, then the StartGame
 * coroutine places the player, fades the screen in and starts a countdown that Update shows and
 * enforces each frame. While gameRunning is true, Update also drives boss music and camera changes
 * on boss levels, shows the goal once the boss is dead, and ends the level when the player reaches
 * the goal. A player death event stops the run, and RestartGame resets platforms, enemies, bosses
 * and life pickups before calling StartGame again, so a restart keeps the same scene and any
 * checkpoint set through SetCheckpoint. The Cancel button toggles the pause menu and freezes
 * scaled time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class GameManager : MonoBehaviour
{
    public int time;
    public GameObject menu;
    public Text timeLeftUI;
    public Image transitionImage;
    public string nextSceneName;
    // Level config
    public bool bossLevel;
    public CameraConf levelCameraConf;
    // Boss config
    public CameraConf bossCameraConf;

    // Game component
    private PlayerController player;
    private GameObject spawn;
    private GameObject goal;
    private GameObject checkpoint;
    private BossController boss;
    private CameraController cam;

    private float startTime;
    private bool gameRunning = false;
    private bool hurryUpPlayed;
    private bool bossMusicStarted;

    // Singleton pattern
    private static GameManager instance;
    /// <summary>
    /// Looks up the scene's GameManager on first access and caches it; if the scene has none it
    /// returns null and tries the lookup again on the next access.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameManager>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        player = FindObjectOfType<PlayerController>();
        spawn = GameObject.FindGameObjectWithTag(GameUtils.TAG_SPAWN);
        goal = GameObject.FindGameObjectWithTag(GameUtils.TAG_GOAL);

        cam = Camera.main.GetComponent<CameraController>();
        boss = FindObjectOfType<BossController>();

        // A level counts as a boss level only if the inspector flag is set and a BossController
        // exists, so later code can use boss without a null check.
        bossLevel = bossLevel && boss != null;

        // Disable pause menu
        if (menu != null)
        {
            menu.SetActive(false);
        }

        // On boss levels the goal starts hidden, and Update shows it again once the boss is dead.
        if (bossLevel && goal != null)
        {
            goal.SetActive(false);
        }
    }

    private void Start()
    {
        StartCoroutine("StartGame");
    }

    private void OnEnable()
    {
        // The subscription is paired with the removal in OnDisable, so a disabled or destroyed
        // manager is not called when the player dies.
        GameEvents.OnPlayerDie += OnPlayerDie;
    }

    private void OnDisable()
    {
        GameEvents.OnPlayerDie -= OnPlayerDie;
    }

    IEnumerator StartGame()
    {
        // Set camera config
        cam.camConfig = levelCameraConf;
    
        // Fade out
        transitionImage.color = new Color(transitionImage.color.r, transitionImage.color.g, transitionImage.color.b, 1);
        // Alpha is forced to 1 so each start, including a restart, begins with the screen fully
        // covered.
        timeLeftUI.text = time.ToString();

        // Move player to the spawn
        if (checkpoint != null)
        {
            player.transform.position = checkpoint.transform.position;
        } else if (spawn != null)
        {
            player.transform.position = spawn.transform.position;
        }
        GameEvents.GameStart();

        // Wait and fade
        Color col = transitionImage.color;
        // Alpha drops by 1 per second of scaled time, so the fade-in lasts about one second and
        // the timer only starts after it.
        while (col.a > 0)
        {
            col.a -= 1.0f * Time.deltaTime;
            transitionImage.color = col;
            yield return null;
        }

        // Start game
        bossMusicStarted = false;
        gameRunning = true;
        hurryUpPlayed = false;
        // The countdown is measured from here, so the fade is not counted against the level time.
        startTime = Time.time;
    }

    private void Update()
    {
        if (gameRunning)
        {
            // Remaining seconds are rounded up and clamped at zero: with time 60 and 12.3 seconds
            // elapsed it shows 48. Time.time is scaled, so the countdown halts while the pause
            // menu sets timeScale to 0.
            timeLeftUI.text = Mathf.Max(0, Mathf.CeilToInt(this.time - (Time.time - this.startTime))).ToString();

            // Play hurry up music if there is only 20 seconds left
            if (!hurryUpPlayed && this.time - (Time.time - this.startTime) <= 20)
            {
                // hurryUpPlayed makes this fire once per run; StartGame clears it at the end of
                // each fade-in.
                SoundManager.Instance.OnHurryUp();
                hurryUpPlayed = true;
            }

            if (bossLevel)
            {
                // Very hackish but shall do the job ... ...
                if (!bossMusicStarted && !boss.IsDead() && Vector3.Distance(player.transform.position, boss.transform.position) < 20)
                {
                    // Music starts within 20 units but stops only beyond 30 units or on the boss's
                    // death, so it does not toggle while the player moves around a single
                    // distance.
                    bossMusicStarted = true;
                    SoundManager.Instance.StartBossBattle();
                } else if (bossMusicStarted)
                {
                  if (Vector3.Distance(player.transform.position, boss.transform.position) > 30 || boss.IsDead())
                    {
                        bossMusicStarted = false;
                        SoundManager.Instance.StopBossBattle();
                    }
                }

                // Change camera if we are close to the boss
                if (Vector3.Distance(player.transform.position, boss.transform.position) < 20 && cam.camConfig != bossCameraConf)
                {
                    // At exactly 20 units neither branch runs, and comparing with the current
                    // config avoids calling ChangeCameraConf every frame.
                    cam.ChangeCameraConf(bossCameraConf);
                } else if (Vector3.Distance(player.transform.position, boss.transform.position) > 20 && cam.camConfig != levelCameraConf)
                {
                    cam.ChangeCameraConf(levelCameraConf);
                }
            }

            // Enable goal when boss is dead
            if (bossLevel && boss.IsDead() && goal != null && !goal.activeSelf)
            {
                goal.SetActive(true);
            }

            // Clear level
            if (goal != null && goal.activeSelf && Vector3.Distance(player.transform.position, goal.transform.position) < 0.5f)
            {
                // Clearing gameRunning first keeps this block and the timeout from running again
                // during the five-second wait.
                gameRunning = false;
                GameEvents.LevelClear();
                StartCoroutine("TransitToNextLevel");
            }

            //  Die by time running out
            if (Time.time - this.startTime > time && player != null)
            {
                // This runs on every frame for as long as gameRunning stays true once the time is
                // up.
                this.player.PlayerDie(false);
            }
        }

        // Pause here
        if (Input.GetButtonDown("Cancel") && menu != null)
        {
            menu.SetActive(!menu.activeInHierarchy);
            // The scale follows the menu's new state, so opening the menu freezes scaled time and
            // closing it restores normal speed.
            Time.timeScale = menu.activeInHierarchy ? 0 : 1;
        }
    }

    IEnumerator TransitToNextLevel()
    {
        // WaitForSeconds uses scaled time, so pausing during this wait lengthens it.
        yield return new WaitForSeconds(5);

        // Fade to black
        Color col = transitionImage.color;
        while (col.a < 1)
        {
            col.a += 1.0f * Time.deltaTime;
            transitionImage.color = col;
            yield return null;
        }

        // Load next level skip if name is empty
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            // A null or empty name falls back to the scene at build index 0.
            SceneManager.LoadScene(nextSceneName);
        } else
        {
            // Just load main menu for now
            SceneManager.LoadScene(0);
        }
    }

    private void OnPlayerDie()
    {
        // Stopping the run first halts the timer, the boss logic and the goal checks during the
        // restart sequence.
        gameRunning = false;
        StartCoroutine("RestartGame");
    }

    IEnumerator RestartGame()
    {
        // Wait for death
        yield return new WaitForSeconds(1);
        // Fade to black
        Color col = transitionImage.color;
        while (col.a < 1)
        {
            col.a += 1.0f * Time.deltaTime;
            transitionImage.color = col;
            yield return null;
        }

        // Restore platform position
        PlatformMovable[] pMovables = FindObjectsOfType<PlatformMovable>();
        // Resets happen only after the screen is fully black, so objects do not visibly jump back.
        foreach (PlatformMovable platform in pMovables)
        {
            platform.ResetPosition();
        }

        // Reset ennemies
        EnnemyController[] ennemies = FindObjectsOfType<EnnemyController>();
        foreach (EnnemyController ennemy in ennemies)
        {
            ennemy.Reset();
        }

        // Reset boss
        BossController[] bosses = FindObjectsOfType<BossController>();
        foreach (BossController boss in bosses)
        {
            boss.Reset();
        }

        // Restore lifes
        GameObject[] lifes = GameObject.FindGameObjectsWithTag(GameUtils.TAG_LIFE);
        foreach (GameObject life in lifes)
        {
            // Re-enabling both collider and renderer makes each tagged life visible and
            // collectable again.
            life.GetComponent<BoxCollider2D>().enabled = true;
            life.GetComponent<SpriteRenderer>().enabled = true;
        }

        // Start back game
        StartCoroutine("StartGame");
    }

    public void SetCheckpoint(GameObject newCheckpoint)
    {
        // Read by StartGame on the next restart; passing null makes restarts use the spawn again.
        this.checkpoint = newCheckpoint;
    }

    public bool IsGameRunning()
    {
        return this.gameRunning;
    }

    public PlayerController GetPlayer()
    {
        return this.player;
    }

    public GameObject GetGoal()
    {
        return this.goal;
    }

    public void RestartLevel()
    {
        // Restart level
        this.menu.SetActive(false);
        // timeScale is global and would stay 0 after the reload if the game was paused; reloading
        // also resets all scene state, including the checkpoint.
        Time.timeScale = 1;
        SceneManager.LoadScene(SceneManager.GetActiveScene().path);
    }

    public void QuitGame()
    {
        // Quit game
        Application.Quit();
    }
}
