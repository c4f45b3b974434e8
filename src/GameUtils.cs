/*
 * Holds the tag strings used to find or identify scene objects, such as the spawn, goal and life
 * tags the game manager looks up.
 */
using UnityEngine;

public static class GameUtils
{
    public static string TAG_PLAYER = "Player";
    public static string TAG_PLATFORM = "Platform";
    public static string TAG_ENNEMY = "Ennemy";
    public static string TAG_SPAWN = "Spawn";
    public static string TAG_GOAL = "Goal";
    public static string TAG_DEATH_AREA = "DeathArea";
    public static string TAG_LIFE = "Life";
    public static string TAG_PROJECTILE = "Projectile";
}
