/*
 * Runs the main menu. Start may show a pending ad, decides whether to show the rating prompt,
 * restores the last song name and difficulty from PlayerPrefs, and writes the defaults back.
 * Button handlers save choices such as difficulty, key and free-play mode to PlayerPrefs before
 * loading the harp, song selector or tutorial scene, and the next scene reads its settings from
 * there. The rating prompt state is pageCounter, which Start and RateThisAppLater share.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MenuScript : MonoBehaviour
{
	public GameObject tunename;
	public GameObject easyBtn,mediumBtn,hardBtn,WelcomeScreen,ratingScreen,getFullVersionWindow;
	/// <summary>
	/// Count of menu visits, kept in the pagecounter pref; Start loads it and either Start or
	/// RateThisAppLater advances it.
	/// </summary>
	private int pageCounter;
	
	void Start ()
	{
		//ads
		if(PlayerPrefs.GetInt("showads",0) == 1){
			// The flag is cleared only inside ShowAd, and only when an ad is ready, so an ad that
			// is not ready stays pending for the next menu load.
			ShowAd();
		}		
		
		
		// Every menu load resets the stored key to c; SetKey can change it afterwards.
		PlayerPrefs.SetString("key","c");
		
		getFullVersionWindow.SetActive(false);
		
		// The prompt logic runs only for users who have not rated and whose tutorialPhase is
		// nonzero.
		if(PlayerPrefs.GetInt("rated",0) == 0 && PlayerPrefs.GetInt("tutorialPhase",0) != 0){
			pageCounter = PlayerPrefs.GetInt("pagecounter",0);
			// The prompt shows at 21, 41, 61 and so on, never at 1. While it shows, the counter is
			// not advanced here, so it comes back on every load until RateThisAppLater moves the
			// counter on or the user rates. Example: a stored 20 is saved as 21, and the next load
			// shows the prompt.
			if(pageCounter % 20 == 1 && pageCounter != 1){				
				ratingScreen.SetActive(true);				
			}else{				
				pageCounter = pageCounter+1;
				PlayerPrefs.SetInt("pagecounter",pageCounter);
				PlayerPrefs.Save();			
				ratingScreen.SetActive(false);
			}
		}else{
				ratingScreen.SetActive(false);
		}
		
		
	
		
		//get last song
		string tune = PlayerPrefs.GetString("song","Fahret Hin");
		tunename.GetComponentInChildren<Text>().text = tune;
		// Writing the values back makes song and mysong exist for scenes that read them without a
		// default.
		PlayerPrefs.SetString("song",tune);
		
		//get last lvl
		int difficulty = PlayerPrefs.GetInt("difficulty",1);
		int isMySong = PlayerPrefs.GetInt("mysong",0);
		PlayerPrefs.SetInt("mysong",isMySong);
		PlayerPrefs.Save();
		
		SetButtonsDifficultyColor(difficulty);
		
		
		if(PlayerPrefs.GetInt("tutorialPhase",0) == 0){
            WelcomeScreen.SetActive(true);
		}else{
			WelcomeScreen.SetActive(false);
		}
		
	}
	
	public void ShowAd() {
		
        if (Advertisement.IsReady()) {
            Advertisement.Show();
			PlayerPrefs.SetInt("showads",0);
            PlayerPrefs.Save();

        }
    }

	public void ShowGetFullVersionWindow(){
		getFullVersionWindow.SetActive(true);
	}
	
	public void HideGetFullVersionWindow(){
		getFullVersionWindow.SetActive(false);
	}
	
	public void RateThisApp(){
        PlayerPrefs.SetInt("rated",1);
        PlayerPrefs.Save();

        if (Application.platform == RuntimePlatform.Android) {
			Application.OpenURL("market://details?id=com.example.musicapp.light");
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
           Application.OpenURL("itms-apps://itunes.apple.com/app/id0000000000");
        }

		ratingScreen.SetActive(false);
		
	}
	
	public void NeverRateThisApp(){
        PlayerPrefs.SetInt("rated",1);
        PlayerPrefs.Save();
		ratingScreen.SetActive(false);
	}
	
	public void RateThisAppLater(){
		// Moves the counter past the prompt value, for example from 21 to 22, so the prompt
		// returns 20 loads later at 41.
		pageCounter = pageCounter+1;
		PlayerPrefs.SetInt("pagecounter",pageCounter);
        PlayerPrefs.Save();
		ratingScreen.SetActive(false);
	}
	
	public void setDifficultyEasy(){
		SetButtonsDifficultyColor(1);			
	}
	
	public void setDifficultyMedium(){
		SetButtonsDifficultyColor(2);
	}
	
	public void setDifficultyHard(){
		SetButtonsDifficultyColor(3);
	}

	/// <summary>
	/// Saves the level, then greys the chosen button and turns the others white; a value outside 1
	/// to 3 is saved but changes no colours.
	/// </summary>
	private void SetButtonsDifficultyColor(int difficulty){
		PlayerPrefs.SetInt("difficulty",difficulty);
		PlayerPrefs.Save();
		switch(difficulty){
			case 1:
				SetButtonColor(easyBtn,true);
				SetButtonColor(mediumBtn,false);
				SetButtonColor(hardBtn,false);
			break;
			case 2:
				SetButtonColor(easyBtn,false);
				SetButtonColor(mediumBtn,true);
				SetButtonColor(hardBtn,false);
			break;			
			case 3:
				SetButtonColor(easyBtn,false);
				SetButtonColor(mediumBtn,false);
				SetButtonColor(hardBtn,true);
			break;
		}
	}
	
	private void SetButtonColor(GameObject btn,bool selected){
		if(selected)
			btn.GetComponent<Image>().color = Color.gray;			
		else
			btn.GetComponent<Image>().color = Color.white;			
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
	
	public void openHarp(){
		// freeplay 1 opens the harp without a song; the song-based handlers set it to 0.
		PlayerPrefs.SetInt("freeplay",1);
		PlayerPrefs.Save();
		SceneManager.LoadScene("HarpPro");
	}
	
	public void openHarpWithSong(){
		PlayerPrefs.SetInt("freeplay",0);
		PlayerPrefs.Save();
		SceneManager.LoadScene("HarpPro");
	}
	
	   public void openHarpArcadeWithSong()
   {
     PlayerPrefs.SetInt("freeplay", 0);
     PlayerPrefs.Save();
     SceneManager.LoadScene("HarpArcade");
   }
	
	public void openSongSelector(){
		SceneManager.LoadScene("SongSelector");
	}
	
	public void openTutorial(){
		// A nonzero tutorialPhase hides the welcome screen and turns on the rating logic on later
		// menu loads.
		PlayerPrefs.SetInt("tutorialPhase",1);
		SceneManager.LoadScene("Taturial");
	}
	
	public void SetKey(string key){
		PlayerPrefs.SetString("key",key);
		PlayerPrefs.Save();
	}
}
