/*
 * Serializable data for one level: points needed and action points.
 */
using UnityEngine;

[System.Serializable]
public class Level
    {
        public int pointsForLevelUp;
        public int actionPoints;
    }
