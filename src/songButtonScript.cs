/*
 * Handles a song list button. SelectedTune saves the button's label and its source fields to
 * PlayerPrefs under the keys TabsReader reads back when a game starts. For community songs, it
 * also fills tagged panel texts with the contributor, the average rating and the rater count.
 */
using UnityEngine;

public class songButtonScript : MonoBehaviour {

    public int mySong, communitySong;
	public float rating;
	public int ratedBy;
	public string contributer = string.Empty;
	public string device_id = string.Empty;
	public string tabs = string.Empty;

	public void SelectedTune() {
		var song = gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text;
		
		GameObject.FindGameObjectWithTag("tunename").GetComponentInChildren<UnityEngine.UI.Text>().text = song;

		PlayerPrefs.SetString("song", song);
        PlayerPrefs.SetInt("mysong", mySong);
        PlayerPrefs.SetInt("communitysong", communitySong);
        PlayerPrefs.SetString("tabs", tabs);
		PlayerPrefs.Save();

		if (communitySong != 0) {
			GameObject.FindGameObjectWithTag("contributer").GetComponentInChildren<UnityEngine.UI.Text> ().text = "Posted by: " + contributer;

			float shownRating = rating;
			// rating holds a sum of ratings, so the average is 14 over 4 raters = 3.5. A zero sum
			// skips the division and shows 0.
			if (rating != 0) {
				shownRating = rating / ratedBy;
			}

			GameObject.FindGameObjectWithTag("rating").GetComponentInChildren<UnityEngine.UI.Text> ().text = "Rating: " + shownRating.ToString ();

			GameObject.FindGameObjectWithTag("ratedby").GetComponentInChildren<UnityEngine.UI.Text> ().text = "Rated by " + ratedBy.ToString () + " heroes";

			// The delete button is shown white only when the song's device_id matches this device;
			// otherwise it is grey.
			if (device_id == SystemInfo.deviceUniqueIdentifier) {
				var deleteButton = GameObject.FindGameObjectWithTag ("delbtn");
				deleteButton.GetComponent<UnityEngine.UI.Image> ().color = Color.white;
			} else {
				var deleteButton = GameObject.FindGameObjectWithTag ("delbtn");
				deleteButton.GetComponent<UnityEngine.UI.Image> ().color = Color.grey;
			}
		}
		
		
	}
}
