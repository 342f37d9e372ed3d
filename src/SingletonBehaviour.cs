using UnityEngine;

/// <summary>
/// Base for the game's one-of-a-kind behaviours. Instance finds the live object of type T when the
/// cached one is missing or destroyed, so each level's new Timer or ParkingManager is found again.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	public static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}
}
