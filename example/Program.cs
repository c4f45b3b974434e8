/*
 * Runs the game from standard input. Main checks the scene name against Scenes.BuildOrder,
 * registers the scenes and boots the engine there. It then passes each non-blank line to Execute
 * and prints Status after it. Execute sends a "click" command to Click, which runs the press
 * action stored with a named button in Scenes.Buttons; any other line becomes a map of held
 * inputs, which Input.Hold takes before Engine.Step runs the frames. Status finds the scene's
 * scripts with FindObjectOfType and adds a part only for the objects the current scene has.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays Unity's part: starts at the scene named on the command line (else scene 0), then reads a
/// command a line: "[N] [Name[=value]]..." holds those buttons, axes and keys for N frames and
/// prints a status line; "click NAME" presses the scene's button NAME.
/// </summary>
public static class Program
{
    /// <summary>
    /// Only these names can be held; any other word in a command line is reported back as unknown.
    /// </summary>
    static readonly HashSet<string> Inputs = new HashSet<string> { "Horizontal", "Vertical", "Run", "Jump", "Action", "Cancel", "UpArrow", "DownArrow" };

    public static int Main(string[] args)
    {
        // Makes the invariant culture the default, so numbers formatted without an explicit
        // culture, such as the F2 values of Status, use a dot as the decimal separator.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        string[] names = System.Array.ConvertAll(Scenes.BuildOrder, entry => entry.name);
        // With no argument, the first scene in build order is used, which is Title.
        string scene = args.Length > 0 ? args[0] : names[0];
        if (System.Array.IndexOf(names, scene) < 0)
        {
            System.Console.Error.WriteLine($"There is no scene '{scene}'; the scenes are {string.Join(", ", names)}.");
            // The exit code 1 tells the caller that no scene was started.
            return 1;
        }
        Scenes.Register();
        Engine.Boot(scene);
        System.Console.WriteLine(Status());
        string line;
        // The loop ends at end of input, or once a script has called Application.Quit; in both
        // cases Main returns 0.
        while (!Engine.QuitRequested && (line = System.Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
                continue;
            // Unknown words are only reported: the known words of the same line have already been
            // held and their frames run.
            foreach (var word in Execute(line))
                System.Console.WriteLine("unknown word: " + word);
            System.Console.WriteLine(Status());
        }
        return 0;
    }

    /// <summary>Runs one command line and returns the words it did not know.</summary>
    public static List<string> Execute(string line)
    {
        // For example, "3 Horizontal=-1 Run" gives 3 frames with Horizontal held at -1 and Run at
        // 1.
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        var unknown = new List<string>();
        // A fresh map is built on each call, so an input from the previous line is released unless
        // the new line names it again.
        var held = new Dictionary<string, float>();
        int frames = 1;
        if (words.Length > 0 && words[0] == "click")
        {
            // A click releases every input first, so the frame that follows the press runs with
            // nothing held.
            Input.Hold(held);
            // Without a name, or with no active button of that name, the whole line comes back as
            // unknown and no frame runs; after a press, one frame runs unless the press asked to
            // quit.
            if (words.Length < 2 || !Click(words[1]))
                unknown.Add(line);
            else if (!Engine.QuitRequested)
                Engine.Step();
            return unknown;
        }
        for (int i = 0; i < words.Length; ++i)
        {
            // "Jump" holds 1 and "Horizontal=-0.5" holds -0.5. "Jump=", "Run=1=2" or a value that
            // is not a number make the word unknown, and a name given twice keeps its last value.
            string[] parts = words[i].Split('=');
            float value = 1f;
            // A count is taken only from the first word, and only when it is positive: "0" or "-2"
            // fall through and, not being input names, are reported as unknown.
            if (i == 0 && int.TryParse(words[i], out int count) && count > 0)
                frames = count;
            else if (Inputs.Contains(parts[0]) && (parts.Length == 1 || (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))))
                held[parts[0]] = value;
            else
                unknown.Add(words[i]);
        }
        Input.Hold(held);
        // Stops early once a frame asks to quit, so the rest of the count is not run.
        for (int i = 0; i < frames && !Engine.QuitRequested; ++i)
            Engine.Step();
        return unknown;
    }

    /// <summary>Calls the method of the scene's shown button of that name, as the button does.</summary>
    public static bool Click(string name)
    {
        // Entries are tried in the order the scene builder added them. The first entry whose
        // object is active in the hierarchy and has that name is pressed, so a button under an
        // inactive parent is skipped.
        foreach (var (button, press) in Scenes.Buttons)
        {
            if (button != null && button.name == name && button.activeInHierarchy)
            {
                press();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps only x and y, rounded to two decimals.
    /// </summary>
    static string Vec(Vector3 v) => $"({v.x:F2},{v.y:F2})";

    public static string Status()
    {
        var status = new StringBuilder($"t={Time.time:F2} scene={SceneManager.GetActiveScene().name}");
        var title = Object.FindObjectOfType<TitleScreenController>();
        // A component converts to false when FindObjectOfType found none, so this part appears
        // only in the scene that has the title controller.
        if (title)
            Music(status, title.GetComponent<AudioSource>());
        var manager = Object.FindObjectOfType<GameManager>();
        if (manager)
        {
            var player = manager.GetPlayer();
            status.Append($" timer={manager.timeLeftUI.text} player={Vec(player.transform.position)} v={Vec(player.GetComponent<Rigidbody2D>().velocity)}");
            // The health shown is the number of children under the health panel, not a field of
            // the player.
            status.Append($" hp={player.healthPanel.transform.childCount}");
            // In the levels, the music comes from the SoundManager's source, whereas on the title
            // screen it comes from the title object's own source.
            Music(status, SoundManager.Instance.GetComponent<AudioSource>());
            status.Append($" menu={(manager.menu.activeSelf ? "on" : "off")} fade={manager.transitionImage.color.a:F2}");
            status.Append($" cam={Vec(Camera.main.transform.position)}");
            var profile = Camera.main.GetComponent<PostProcessingBehaviour>().profile;
            status.Append($" grading={(profile.colorGrading.enabled ? "on" : "off")} bloom={profile.bloom.settings.bloom.intensity:F2}");
        }
        var checkpoint = Object.FindObjectOfType<Checkpoint>();
        if (checkpoint)
            status.Append($" checkpoint={(checkpoint.GetComponent<Animator>().GetBool("Enabled") ? "on" : "off")}");
        // Only the first enemy and the first boss that FindObjectOfType returns are reported.
        var enemy = Object.FindObjectOfType<EnnemyController>();
        if (enemy)
            status.Append($" enemy={Vec(enemy.transform.position)}{(enemy.GetComponent<Animator>().GetBool("Dead") ? " dead" : "")}");
        var boss = Object.FindObjectOfType<BossController>();
        if (boss)
            status.Append($" boss={Vec(boss.transform.position)}{(boss.IsDead() ? " dead" : "")} shots={Object.FindObjectsOfType<Projectile>().Length}");
        var platform = Object.FindObjectOfType<PlatformMovable>();
        if (platform)
            status.Append($" platform={Vec(platform.transform.position)}");
        var wheel = Object.FindObjectOfType<ExampleWheelController>();
        if (wheel)
        {
            // Reads the _MotionAmount float from the wheel's motion-vector material;
            // Material.GetFloat gives 0 until something has set it.
            float motion = wheel.motionVectorRenderer.material.GetFloat(Shader.PropertyToID("_MotionAmount"));
            status.Append($" wheel={wheel.GetComponent<Rigidbody>().angularVelocity.x:F2} motion={motion:F3}");
        }
        return status.ToString();
    }

    static void Music(StringBuilder status, AudioSource source)
    {
        // Shows "none" when no clip is set. The sfx part appears only after a PlayOneShot and then
        // keeps naming the most recent one.
        status.Append($" music={(source.clip ? source.clip.name : "none")}({(source.isPlaying ? "on" : "off")})");
        if (source.lastOneShot)
            status.Append($" sfx={source.lastOneShot.name}");
    }
}
