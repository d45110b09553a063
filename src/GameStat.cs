/*
 * Statistic identifiers with implicit values in declaration order, from LevelType = 0 to
 * VotePillarDamage = 31; adding a member anywhere but the end shifts every later value and any
 * integers already stored.
 */
using UnityEngine;
using Rewired;

public enum GameStat {
    LevelType,
    LevelCompleted,
    TimePlayed,
    FuelGained,
    PlayerCount,
    Active,
    ActivePlayers,
    AllActive,
    Alive,
    AlivePlayers,
    AllAlive,
    Kills,
    PartsLost,
    Deaths,
    DamageTaken,
    Healed,
    SelfDamage,
    SelfPartsLost,
    Suicides,
    FriendlyPartsLost,
    FriendlyKills,
    FriendlyDamage,
    FriendlyHealed,
    Wins,
    Losses,
    LevelsPlayed,
    MinPlayers,
    MaxPlayers,
    CarsDestroyed,
    GeneratorDamage,
    GeneratorsDestroyed,
    VotePillarDamage
}
