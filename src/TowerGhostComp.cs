/*
 * Tags a placement ghost's shell with the tower type it stands for.
 */
using System;
using UnityEngine;

public class TowerGhostComp: MonoBehaviour
{
	public Tower.Type type;
}
