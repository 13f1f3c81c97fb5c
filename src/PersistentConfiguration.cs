/*
 * Holds the game's world and level setup: PersistentConfigurationHolder carries the
 * inspector-edited worlds and tutorial levels. PersistentConfiguration converts those worlds into
 * serializable copies, kept next to ad, currency, shield and score counters. Each WorldInfo
 * becomes a WorldInfoSerializable whose levels become LevelInfoSerialisable entries, and both
 * classes find entries by name with a linear search.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class PersistentConfigurationHolder : MonoBehaviour
{
    public List<WorldInfo> GameWorlds;
    public LevelInfo[] TutorialLevels;
}


[Serializable]
public class PersistentConfiguration
{
    [HideInInspector]
    public bool DidDownloadAdConfiguration = false;

    public bool DidStartShowingAds = false;
    public int SkippedAdsSoFar = 0;
    public int PlaysBeforeFirstAd;
    public int PlaysBetweenAds;

    public int CoinsForIncentivised = 0;
    public int CoinsToRetry = 0;
    public int CoinsForShield = 0;
    public int TotalCurrency = 0;
    public int TotalShields = 0;
    public int TotalScore = 0;


    public bool PurchasedRemoveAds = false;

    public WorldInfoSerializable[] GameWorlds;

    public PersistentConfiguration(List<WorldInfo> gameWorlds = null)
    {
        // Without a world list, GameWorlds stays null and getWorldWithName returns null.
        if (gameWorlds != null)
        {
            GameWorlds = new WorldInfoSerializable[gameWorlds.Count];
            for (int i = 0; i < gameWorlds.Count; i++)
            {
                GameWorlds[i] = new WorldInfoSerializable(gameWorlds[i]);
            }
        }
    }

    public WorldInfoSerializable getWorldWithName(string name)
    {
        WorldInfoSerializable world = null;
        if (GameWorlds != null)
        {
            // Returns the first world whose name matches, or null when none matches.
            for (int i = 0; i < GameWorlds.Length; i++)
            {
                if (GameWorlds[i].WorldName == name)
                {
                    world = GameWorlds[i];
                    break;
                }
            }
        }
        return world;
    }
}

[Serializable]
public class WorldInfo
{
    public string WorldName;
    public LevelInfo[] WorldLevels;
    public Transform WorldPanel;
    public Color LevelButtonTextColor;
}

[Serializable]
public class WorldInfoSerializable
{
    public string WorldName;
    public bool UnlockedImpossibleLevels = false;
    public int UnlockedStars = 0;
    public LevelInfoSerialisable[] WorldLevels;

    public WorldInfoSerializable(WorldInfo worldInfo = null)
    {
        // A given world must have a WorldLevels array; each level is converted in order.
        if (worldInfo != null)
        {
            WorldName = worldInfo.WorldName;
            WorldLevels = new LevelInfoSerialisable[worldInfo.WorldLevels.Length];

            for (int i = 0; i < worldInfo.WorldLevels.Length; i++)
            {

                WorldLevels[i] = new LevelInfoSerialisable(worldInfo.WorldLevels[i]);
            }
        }
    }

    public LevelInfoSerialisable getLevelWithName(string name)
    {
        LevelInfoSerialisable level = null;
        if (WorldLevels != null)
        {
            for (int i = 0; i < WorldLevels.Length; i++)
            {
                // Matches on SceneName only, so a level is never found by its easy scene name.
                if (WorldLevels[i].SceneName == name)
                {
                    level = WorldLevels[i];
                    break;
                }
            }
        }
        return level;
    }
}
