/*
 * Runs a harmonica tab game. Start reads difficulty and mode from PlayerPrefs and, unless in free
 * play, calls StartGame. StartGame loads the song text as space-separated tokens and schedules
 * GetTab on a repeating timer. Each GetTab call either spawns a moving note sized by its length or
 * counts down the remaining ticks of the current note. When tokens run out, the list is refilled
 * if repeat is on; otherwise the timer stops and Update starts checking for game over. That check
 * fires once the score and miss counts, raised through the public addScore and addMissed, add up
 * to numOfNotes. Community songs also get a rating that is posted to a server with an MD5 hash.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class TabsReader : MonoBehaviour {

	// Public Unity Elements
	public GameObject   note, canvas, song, notePlaying;
	public UnityEngine.UI.Text txtScore, txtMissed, gameOverCurrentScore, gameoverBestScore;
	public GameObject   gameOver, btnRepeat, ratingScreen, rate1, rate2, rate3, rate4, btnSubmit;

	public Sprite   imgHole1, imgHole2, imgHole3, imgHole4, imgHole5, imgHole6, imgHole7, imgHole8, imgHole9, imgHole10;

	// Member Variables
	private bool    repeat;
	private int     difficulty;
	private float   noteSpeed;
	private int     tabLength;
	private string  contents;
	private string  secretKey = "YOUR_SECRET_KEY";
	private string[] tab;
	private System.Collections.Generic.List<string> tabs, tabs4Repeat;
	public static bool     isArcade;
	private int     numOfNotes;
	private bool    checkGameOver;
	private bool ratingNotSubmitted = true;
	private int communitySong;
	public int score, missed;
	static string site = "http://www.tabs-rating.example/";
	private int tab_rating;

	void Start() {
		// Reset the Rate Buttons
		SetButtonColor(rate1, false);
		SetButtonColor(rate2, false);
		SetButtonColor(rate3, false);
		SetButtonColor(rate4, false);

		ratingScreen.SetActive(false);

		// With no difficulty saved, difficulty 1 is used.
		difficulty = PlayerPrefs.GetInt("difficulty", 1);

		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "HarpArcade") {
			isArcade = true;
		}
		else {
			isArcade = false;
		}

		var isFreePlay = PlayerPrefs.GetInt("freeplay", 0);
		communitySong = PlayerPrefs.GetInt ("communitysong", 0);

		// In free play no song is started; only the game-over panel is hidden.
		if (isFreePlay == 0) {
			StartGame();
		} else {
			gameOver.SetActive(false);
		}
	}

	// Repeat song
	public void repeatPressed() {

		// Toggles repeat and saves it. The button turns grey while repeat is on and white while it
		// is off.
		if (repeat) {

			btnRepeat.GetComponent<UnityEngine.UI.Image>().color = Color.white;
			repeat = false;
			PlayerPrefs.SetInt("repeat", 0);
			PlayerPrefs.Save();

		} else {

			btnRepeat.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
			repeat = true;
			PlayerPrefs.SetInt("repeat", 1);
			PlayerPrefs.Save();

		}
	}

	public void StartGame() {

		// Update ignores game over until GetTab has used up the tab list.
		checkGameOver = false;

		
		score = missed = 0;
		txtScore.text = "0";
		txtMissed.text = "0";
		gameOver.SetActive(false);
		ratingScreen.SetActive(false);

		var fileName = PlayerPrefs.GetString("song");

		GetTabs(fileName);

		song.GetComponent<UnityEngine.UI.Text>().text = fileName;

		// Set defaults
		float newRate = 60;
		noteSpeed = 86;

		// Difficulties outside 1-3 keep the defaults of rate 60 and speed 86.
		switch (difficulty) {
			case 1: newRate = 80; noteSpeed = 133; break;
			case 2: newRate = 100; noteSpeed = 166; break;
			case 3: newRate = 140; noteSpeed = 233; break;
		}

		txtMissed.text = "0";
		txtScore.text = "0";
		// GetTab runs twice per beat, first after 1 second: at rate 80 the interval is 60/80*0.5 =
		// 0.375 s.
		InvokeRepeating("GetTab", 1, ((60/newRate) * 0.5f));
	}

	void Update() {

		if (!checkGameOver) {
			return;
		}

		// Equality rather than >=, so rests must be subtracted from numOfNotes for this to be
		// reached.
		if (numOfNotes == missed + score) {
			ShowGameOverScreen();
		}
	}

	void GetTabs(string fileName) {

		// Spaces in the displayed song name become underscores to form the file or resource name.
		fileName = fileName.Replace(' ', '_').Trim();

		// The three sources are a text file in persistent data for the user's own songs, the
		// PlayerPrefs tabs string for community songs, and a Resources text asset otherwise.
		if (PlayerPrefs.GetInt("mysong", 0) == 1) {
			contents = System.IO.File.ReadAllText (Application.persistentDataPath + "/" + fileName + ".txt");
		} else if (communitySong != 0) {
			contents = PlayerPrefs.GetString ("tabs", string.Empty);
		} else {
			var file = (TextAsset) Resources.Load (fileName);
			contents = file.text;
		}

		// Each token is expected as length, 'x', then note, e.g. "2x-4". The count includes rests,
		// which GetTab later subtracts.
		tabs = contents.Split(new char[]{' '}).ToList();
		// Kept untouched so that repeat mode can refill tabs after GetTab consumes it.
		tabs4Repeat = new System.Collections.Generic.List<string>(tabs);
		numOfNotes = tabs.Count;
		
	}

	float GetArcadeHolePosition(string noteHole) {

		// Screen x position per hole in arcade layout; an unrecognised hole falls back to -620.
		float holePosition = -620;

		switch (noteHole) {
			case "1": holePosition = -625; break;
			case "2": holePosition = -492; break;
			case "3": holePosition = -350; break;
			case "4": holePosition = -214; break;
			case "5" : holePosition = -72; break;
			case "6": holePosition = 61; break;
			case "7": holePosition = 199; break;
			case "8": holePosition = 335; break;
			case "9": holePosition = 465; break;
			case "10": holePosition = 592; break;

		}

		return holePosition;
	}

	void GetTab() {

		// Check for tabs to play
		if (tabs.Count > 0) {

			// tabLength counts the timer ticks left for the current note; a new token is read only
			// when it reaches zero.
			if (tabLength == 0) {

				// Get the notes to play
				tab = tabs[0].Split(new char[]{'x'});

				// Parse a number out of the tab note
				int.TryParse(tab[0], out tabLength);

				// Remove 1st segment from the note list
				tabs.RemoveAt(0);

				// Exit if note is actually just a rest notes "r"
				if (tab[1] == "r") {
					// A rest spawns nothing. It leaves the note count, and this tick counts as its
					// first: "3xr" sets tabLength 3, and the next two calls just count down.
					numOfNotes--;
					tabLength--;
					return;
				}

				// Parse the number that the note is above
				var selectedHole = Regex.Match(tab[1], @"\d+").Value;

				// selectedHole holds the first run of digits in the note, so "-3'" gives "3".
				Vector3 notePosition = new Vector3(0, 0, 0);

				// Arcade spreads notes across by hole; otherwise every note starts at the same x.
				if (HarpScript.isArcade) {
					notePosition = new Vector3(GetArcadeHolePosition(selectedHole), 250, 0);
				} else {
					notePosition = new Vector3(-668, 250, 0);
				}

				GameObject newNote = Instantiate(note, notePosition, Quaternion.identity);

				GameObject childNote = newNote.transform.Find("Mask/Bar").gameObject;

				Vector2 sizeDelta = new Vector2();
				Vector2 colliderOffset = new Vector2();
				Vector2 childPosition = new Vector2();

				// Arcade notes are vertical bars and others horizontal, with the collider shifted
				// half the length. For tabLength 3, arcade gives 100x150 with offset (0,75);
				// otherwise 150x100 with offset (-75,0), and the bar child sits at x+50.
				if (isArcade) {
					sizeDelta = new Vector2(100, tabLength * 50);
					colliderOffset = new Vector2(0, tabLength * 25);
					childPosition = new Vector2(newNote.transform.position.x, newNote.transform.position.y + 100);
				}
				else {
					sizeDelta = new Vector2(tabLength * 50, 100);
					colliderOffset = new Vector2(tabLength * -25, 0);
					childPosition = new Vector2(newNote.transform.position.x + sizeDelta.x - 100, newNote.transform.position.y);
				}

				childNote.GetComponent<RectTransform>().sizeDelta = sizeDelta;
				childNote.transform.position = childPosition;

				newNote.GetComponent<RectTransform>().sizeDelta = sizeDelta;

				BoxCollider2D collider = newNote.GetComponent<BoxCollider2D>();
				collider.size = sizeDelta;
				collider.offset = colliderOffset;

				// Speed comes from the difficulty chosen in StartGame.
				newNote.GetComponent<NoteScript>().speed = noteSpeed;

				

				// Sprite chosen per hole; any other hole keeps imgHole1.
				Sprite imgHole = imgHole1;
				switch (selectedHole) {
					case "1": imgHole = imgHole1; break;
					case "2": imgHole = imgHole2; break;
					case "3": imgHole = imgHole3; break;
					case "4": imgHole = imgHole4; break;
					case "5" : imgHole = imgHole5; break;
					case "6": imgHole = imgHole6; break;
					case "7": imgHole = imgHole7; break;
					case "8": imgHole = imgHole8; break;
					case "9": imgHole = imgHole9; break;
					case "10": imgHole = imgHole10; break;
					
				}

				childNote.GetComponent<UnityEngine.UI.Image>().sprite = imgHole;

				// Update Note Length
				tabLength--;
				
				// Add text to the notes
				newNote.GetComponentInChildren<UnityEngine.UI.Text>().text = tab[1];
				// The note text is used as the tag, so a collider with a matching tag can mark
				// this note "hit".
				newNote.tag = tab[1];

				// Parenting to the canvas makes the UI note render with the rest of the interface.
				newNote.transform.SetParent (canvas.transform);
				
			} else {
				// A note still sounding uses up one tick.
				tabLength--;
			}
			
		} else if (repeat) {
			
			// Refill from the saved copy and grow numOfNotes by the new token count.
			tabs = new System.Collections.Generic.List<string>(tabs4Repeat);
			numOfNotes = numOfNotes + tabs.Count();
			
		} else {
			// Stops GetTab and lets Update start comparing counts for game over.
			CancelInvoke();
			checkGameOver = true;
		}
	}

	void ShowGameOverScreen() {
		gameOver.SetActive (true);

		gameOverCurrentScore.text = "Score: " + score.ToString ();

		string song = PlayerPrefs.GetString("song");

		// The best score is keyed by song name plus difficulty, e.g. song "Blues" at difficulty 2
		// uses "Blues2".
		int bestScore = PlayerPrefs.GetInt(song + difficulty.ToString(), 0);

		if (score > bestScore) {
			gameoverBestScore.text = "Best Score: " + score.ToString();

			PlayerPrefs.SetInt(song + difficulty.ToString(), score);
			PlayerPrefs.Save();
		}
		else {
			gameoverBestScore.text = "Best Score: " + bestScore.ToString();
		}

		// The rating screen appears only for community songs that have not been rated since this
		// component was created.
		if (communitySong != 0 && ratingNotSubmitted) {
			ratingScreen.SetActive (true);
		}
	}

	public void SetRating(int rating) {
		PlayerPrefs.SetInt("difficulty", difficulty);
		PlayerPrefs.Save();

		// Rating n highlights the first n buttons; values outside 1-4 leave tab_rating and the
		// buttons unchanged.
		switch (rating) {
			case 1: tab_rating = 1; SetButtonColor (rate1, true); SetButtonColor (rate2, false); SetButtonColor (rate3, false); SetButtonColor (rate4, false); break;
			case 2: tab_rating = 2; SetButtonColor (rate1, true); SetButtonColor (rate2, true); SetButtonColor (rate3, false); SetButtonColor (rate4, false); break;
			case 3: tab_rating = 3; SetButtonColor (rate1, true); SetButtonColor (rate2, true); SetButtonColor (rate3, true); SetButtonColor (rate4, false); break;
			case 4: tab_rating = 4; SetButtonColor (rate1, true); SetButtonColor (rate2, true); SetButtonColor (rate3, true); SetButtonColor (rate4, true); break;
		}
	}

	void SetButtonColor (GameObject btn, bool selected) {
		if (selected) {
			btn.GetComponent<UnityEngine.UI.Image>().color = Color.white;
		} else {
			btn.GetComponent<UnityEngine.UI.Image>().color = Color.grey;
		}
	}

	public void SubmitRating() {
		// Cleared first, so a later game over does not show the rating screen again.
		ratingNotSubmitted = false; 
		StartCoroutine (SaveRating2Community());

		ratingScreen.SetActive (false);
	}

	public string Md5Sum(string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, so the 16-byte MD5 yields 32 characters.
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}

	System.Collections.IEnumerator SaveRating2Community()
	{
		// The hash combines the device identifier with secretKey and is sent along with the raw
		// device id.
		string hash = Md5Sum(SystemInfo.deviceUniqueIdentifier + secretKey);

		// Send the rating of the community song to the server
		WWWForm form = new WWWForm();
		form.AddField("tab_id", communitySong);
		form.AddField("tab_rating", tab_rating);
		form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
		form.AddField("hash", hash);

		UnityEngine.Networking.UnityWebRequest response = UnityEngine.Networking.UnityWebRequest.Post(site + "setRating.php", form);
		// The coroutine waits until the request completes; the response is not read.
		yield return response.Send();
	}

	public void addScore() {
		// Both counters also update their on-screen text, and Update compares their sum with
		// numOfNotes.
		score++;
		txtScore.text = "" + score;
	}

	public void addMissed() {
		missed++;
		txtMissed.text = "" + missed;
	}

}
