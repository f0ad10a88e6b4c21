/*
 * Moves a note across the screen on each physics step: downward in the arcade scene, rightward
 * otherwise. Once it passes a fixed line, it shrinks its Scrollbar to show the note being used up.
 * When the bar falls to 0.1, it reports a score or a miss to the TabsReader on the gameManager
 * object and destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NoteScript : MonoBehaviour {

	public float speed = 200;
	/// <summary>
	/// Static, so all notes share one value; each note's Start sets it again from the active scene
	/// name.
	/// </summary>
	public static bool isArcade = false;
	private Scrollbar  scrollBar;
	private Text text;

    // Use this for initialization
    void Start () {
		scrollBar = gameObject.GetComponent<Scrollbar>();
		text = gameObject.GetComponentInChildren<Text>();

    	if ( SceneManager.GetActiveScene().name == "HarpArcade"){
			isArcade = true;
		}else{
			isArcade = false;
		}
	}

	void FixedUpdate () {
		if (isArcade) {			
			
			// Arcade notes start draining at or below y -435; in the other mode they start at or
			// past x 800.
			if (transform.position.y <= -435) {
				
				
				if(text.transform.position.y <= -413)
					text.text = string.Empty;
				
				// Shrinks by the distance moved divided by the note's height. With speed 200 and a
				// 0.02 step the note moves 4 units, so a 100-high note loses 0.04 per step.
				scrollBar.size = scrollBar.size - Time.fixedDeltaTime * speed/transform.GetComponent<RectTransform>().sizeDelta.y;
				
				transform.position = new Vector3(transform.position.x, 
				transform.position.y - speed * Time.fixedDeltaTime, 
				transform.position.z);

				if (scrollBar.size <= 0.1F) {

					GameObject gm = GameObject.FindGameObjectWithTag("gameManager");
					
					// A note tagged hit counts as scored; any other tag counts as missed.
					if (gameObject.tag != "hit")
						gm.GetComponent<TabsReader>().addMissed();
					else
						gm.GetComponent<TabsReader>().addScore();
					
					Destroy(gameObject);	
				}
			} else {
				transform.position = new Vector3(transform.position.x,transform.position.y - speed * Time.fixedDeltaTime,transform.position.z);
			}

		} else {

			if (transform.position.x >= 800)
			{
				
				if(text.transform.position.x >= 780) 
					text.text = string.Empty;
				
				scrollBar.size = scrollBar.size - Time.fixedDeltaTime * speed/transform.GetComponent<RectTransform>().sizeDelta.x;
				
				transform.position = new Vector3(transform.position.x + speed * Time.fixedDeltaTime, 
					transform.position.y,transform.position.z);

				if (scrollBar.size <= 0.1F) {
					
					GameObject gm = GameObject.FindGameObjectWithTag("gameManager");
					
					if (gameObject.tag != "hit")
						gm.GetComponent<TabsReader>().addMissed();
					else
						gm.GetComponent<TabsReader>().addScore();
					
					Destroy(gameObject);	
				}	
			}else{
				transform.position = new Vector3(transform.position.x + speed * Time.fixedDeltaTime, 
					transform.position.y,transform.position.z);
			}
		}
	}
}
