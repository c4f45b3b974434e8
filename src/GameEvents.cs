using System;

/// <summary>
/// Static hub of the game's events: scripts add their handlers in OnEnable and remove them in
/// OnDisable; each raise method does nothing when no handler is added.
/// </summary>
public static class GameEvents
{
    public static event Action OnGameStart;
    public static event Action OnPlayerDie;
    public static event Action OnLevelClear;

    public static void GameStart()
    {
        if (OnGameStart != null)
            OnGameStart();
    }

    public static void PlayerDie()
    {
        if (OnPlayerDie != null)
            OnPlayerDie();
    }

    public static void LevelClear()
    {
        if (OnLevelClear != null)
            OnLevelClear();
    }
}
