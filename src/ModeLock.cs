/*
 * Hides this lock overlay once its mode is unlocked in GameManager; mode 4 instead waits until
 * modes 1, 2 and 3 are all unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeLock : MonoBehaviour {
    public int mode;

    void Start () {
		
	}

    void Update()
    {
        if (mode == 4)
        {
            if (GameManager.Instance.IsModeUnlock(1) && GameManager.Instance.IsModeUnlock(2) && GameManager.Instance.IsModeUnlock(3) && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                // For mode 4 the parent's Button is made non-interactable as well as uncovered;
                // the parent must carry a Button component.
                transform.parent.GetComponent<Button>().interactable = false;
            }
        }
        else
        {
            if (GameManager.Instance.IsModeUnlock(mode) && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
