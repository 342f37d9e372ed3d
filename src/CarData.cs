using System;
using UnityEngine;

/// <summary>
/// One car: speed, turning and difficulty run from 0 to 1. The controls cap their values at speed,
/// and ParkingManager needs difficulty x 100 accuracy to win.
/// </summary>
[Serializable]
public class CarData
{
	public string name;
	public float speed;
	public float turning;
	public float difficulty;
	/// <summary>
	/// Spawned in a level by VehicleManager.
	/// </summary>
	public GameObject gamePrefab;
	/// <summary>
	/// Shown on the menu; its Animator has a "Fly" flag.
	/// </summary>
	public GameObject menuPrefab;
}
