/*
 * Sets the showads preference to 1, saves it, and loads the Menu scene at once.
 */
using UnityEngine;

public class ads : MonoBehaviour {

	void Start () {
		PlayerPrefs.SetInt("showads", 1);
		PlayerPrefs.Save();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
	}

	void Awake () {

	}
}
