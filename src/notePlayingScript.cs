using UnityEngine;

public class notePlayingScript : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnTriggerEnter2D (Collider2D collision) {
		var newNote = collision.gameObject;
		
		if (newNote.tag == tag) {
			newNote.tag = "hit";
		}
	}
	
}
