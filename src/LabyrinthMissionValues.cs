/*
 * Plain container for the values tracked for labyrinth missions: time, turns, combos, fog, skills
 * used, damage taken, and extra enemies grouped by string key.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using FiveRocksUnity;

public class LabyrinthMissionValues
{
    public double elapsedSeconds;
    public int elapsedTurns;
    public int maxComboCount;

    public int totalFogCount;
    public int brokenFogCount;

    public List<string> usedSkills = new List<string>();
    public int totalReceivedDamage;

    public bool isActive;

    public Dictionary<string, List<EnemyData>> additionalEnemies = new Dictionary<string, List<EnemyData>>();
}
