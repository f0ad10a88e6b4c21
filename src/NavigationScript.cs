/*
 * Loads the menu or song selector scene from button calls, and returns to the menu when Escape is
 * pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NavigationScript : MonoBehaviour
{
   public void goToMenu()
   {
     SceneManager.LoadScene("Menu");
   }
	
	public void goToSongSelector()
	{
		SceneManager.LoadScene("SongSelector");
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape)){
			goToMenu();
		}
		
	}
}
