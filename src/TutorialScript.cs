/*
 * Steps a harmonica tutorial through numbered phases saved in PlayerPrefs. Update calls the
 * handler for the current phase every frame, and each handler rewrites the description text.
 * Phases 2-4 advance themselves when HarpScript's currentDetectedNote matches; the other phases
 * wait for the public nextTaturialPhase to be called. Phase 0 has no handler, so Start's welcome
 * text stays on screen. Because the phase is saved on every step, a restart resumes at the saved
 * phase, and passing phase 7 loads the Menu scene.
 */
using UnityEngine;

public class TutorialScript : MonoBehaviour {

	int tutorialPhase;

	public UnityEngine.UI.Text gameOverDescriptionText;
	public GameObject gameOver;
	public GameObject note4, noteMinus4, note5, note6;
	public UnityEngine.UI.Text btnNext;
	public GameObject gameoverwindow;
	int lastNote;

	// Use this for initialization
	void Start () {
		gameoverwindow.SetActive(false);
		note4.SetActive(false);
		noteMinus4.SetActive(false);
		note5.SetActive(false);
		note6.SetActive(false);
		gameOverDescriptionText.text = "Welcome!\r\nFirst thing you need to\r\nlearn is to play a single\r\nnote, meaning blowing\r\nor drawing on a single\r\nhole.";
		// Resumes from the saved phase, or 0 on first run.
		tutorialPhase = PlayerPrefs.GetInt("tutorialPhase", 0);
		gameOver.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {

		// Any phase outside 1-7 does nothing here.
		switch(tutorialPhase) {
			case 1: phase1(); break;
			case 2: phase2(); break;
			case 3: phase3(); break;
			case 4: phase4(); break;
			case 5: phase5(); break;
			case 6: phase6(); break;
			case 7: phase7(); break;
		}

	}

	void phase1() {
		gameOverDescriptionText.text = "Welcome! glad you are here.\r\nFirst thing you need to\r\nlearn is to play a single\r\nnote, meaning blowing\r\nor drawing on a single\r\nhole on your C harmonica.";
	}

	void phase2() {
		gameOverDescriptionText.text = "Make sure you are in a\r\nquiet place, get your C \r\nkey harmonica and\r\nlet's try playing the C note\r\nby blowing into hole 4.";

		// Advances as soon as one frame reports the expected note value.
		if (GetComponent<HarpScript>().currentDetectedNote == 72) {
			nextTaturialPhase();
		}
	}

	void phase3() {
		gameOverDescriptionText.text = "Great job, now let's try\r\nthe note D located in -4.\r\nWhen there is a '-' sign near\r\nthe hole number it means draw.\r\nSo let's try -4.";

		if (GetComponent<HarpScript>().currentDetectedNote == 74) {
			nextTaturialPhase();
		}
	}

	void phase4() {
		gameOverDescriptionText.text = "From what I can hear we are\r\nmaking progress, let's try\r\n5 then -5 one after the other.\r\nTake your time and make sure\r\nyou are playing a single hole.";

		// Requires the detected value to go straight from 76 to 77. lastNote is updated on every
		// other frame, so any different reading in between resets the sequence.
		if (GetComponent<HarpScript>().currentDetectedNote == 77 && lastNote == 76) {
			nextTaturialPhase();
		}
		else {
			lastNote = GetComponent<HarpScript>().currentDetectedNote;
		}
	}

	void phase5() {
		gameOverDescriptionText.text = "Wonderful,\r\n great progress!\r\nEach note has it's own length.\r\nThe time you will play each\r\nnote depends on it's length.";
	}

	void phase6() {
		gameOverDescriptionText.text = "One last thing, in your\r\nharmonica there are 10 holes, but\r\nyou can produce more than 20\r\nnotes using a technique called\r\nbending, to achieve this you will\r\nneed to change the air flow, try\r\nsaying eeeeh ohhh... while playing.";
	}

	void phase7() {
		gameOverDescriptionText.text = "Holes that can be bent on the\r\ndraw are 1,2,3,4 and 6.\r\nOn the blow 8,9,10.\r\nA note with a draw will look like:\r\n-3' for 1 step, -3'' for 2 steps.\r\nThe ' sign means bend.\r\nYou will get instant feedbacks.";
		// The final phase relabels the next button.
		btnNext.text = "Finish";
	}

	public void nextTaturialPhase() {
		tutorialPhase++;

		// The four practice notes are visible only during phase 5 and hidden in every other phase.
		if (tutorialPhase == 5) {
			note4.SetActive(true);
			noteMinus4.SetActive(true);
			note5.SetActive(true);
			note6.SetActive(true);
		}
		else {
			note4.SetActive(false);
			noteMinus4.SetActive(false);
			note5.SetActive(false);
			note6.SetActive(false);	
		}

		PlayerPrefs.SetInt("tutorialPhase", tutorialPhase);
		PlayerPrefs.Save();
		// The saved value is now 8, which no case in Update handles.
		if (tutorialPhase == 8) {
			UnityEngine.SceneManagement.SceneManager.LoadScene ("Menu");
		}
	}

}
