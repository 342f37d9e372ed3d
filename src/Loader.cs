/*
 * Waits delay seconds, then loads the scene whose build index is in the static levelToLoad,
 * freeing unused assets meanwhile.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

public class Loader : MonoBehaviour {
	public static int levelToLoad = 0;
	public float delay = 3f;

	void Start () {
		// WaitForSeconds runs on scaled time, so a time scale left at zero would stall the load.
		Time.timeScale = 1f;
		StartCoroutine( LoadLevel(delay) );
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

	IEnumerator LoadLevel(float delay){
		yield return new WaitForSeconds (delay);
		SceneManager.LoadScene (levelToLoad);
	}

}
