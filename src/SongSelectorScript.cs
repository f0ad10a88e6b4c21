/*
 * Lists songs as buttons, one name per line, taken from a bundled text resource or from the user's
 * mysongs.txt in persistent storage. Each category handler rebuilds the list and resets the repeat
 * pref. Delete and edit act on the name stored in the song pref and keep mysongs.txt and the
 * per-song tab files in step. Edit passes that name to the tab editor scene through PlayerPrefs.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SongSelectorScript : MonoBehaviour {
	public GameObject songButton;
	public GameObject seditSongButton;
	public GameObject songs, tunename, btnDelete,getFullVersionWindow;

	/// <summary>
	/// Trimmed names of the listed songs; deleteSong rewrites mysongs.txt from this list.
	/// </summary>
	List<string> mySongs;
	// Use this for initialization
	void Start () {
		getFullVersionWindow.SetActive(false);
		mySongs = new List<string>();
		
		btnDelete.SetActive(false);
		seditSongButton.SetActive(false);
		
		string tune = PlayerPrefs.GetString("song","Fahret Hin");
		tunename.GetComponentInChildren<Text>().text = tune;
		GetSongs("1_melodies_list");		
		PlayerPrefs.SetInt("repeat",0);
		PlayerPrefs.Save();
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
			Application.OpenURL("market://details?id=com.example.musicapp");
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
           Application.OpenURL("itms-apps://itunes.apple.com/app/id0000000000");
        }

		getFullVersionWindow.SetActive(false);
	}

	// Update is called once per frame
	void Update () {

		// Checked every frame, so the delete and edit buttons follow the mysong pref as soon as it
		// changes.
		if(PlayerPrefs.GetInt("mysong") == 1){			
			btnDelete.SetActive(true);
			seditSongButton.SetActive(true);
		}else{
			btnDelete.SetActive(false);
			seditSongButton.SetActive(false);
		}

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OpenMenu();
		}
	}
	
	public void GetPracticeSongs(){
		GetSongs("1_practice_list");
		PlayerPrefs.SetInt("repeat",0);
        PlayerPrefs.Save();
	}
	
	public void GetBluesSongs(){
		GetSongs("1_blues_list");	
		PlayerPrefs.SetInt("repeat",0);
        PlayerPrefs.Save();
	}
	
	public void GetMelodies(){
		GetSongs("1_melodies_list");	
		PlayerPrefs.SetInt("repeat",0);
        PlayerPrefs.Save();
	}
	
	public void GetMySongs(){
		GetSongs("mysongs");		
		PlayerPrefs.SetInt("repeat",0);
        PlayerPrefs.Save();
	}
	
	private void GetSongs(string fileName){
		mySongs.Clear();
		
		int isMy=0;
		foreach (Transform child in songs.transform) {
			GameObject.Destroy(child.gameObject);
		}
		
		float posY = 305;
		float rowHeight = 105;
		string data;
		
		if(fileName == "mysongs"){
			isMy = 1;
			data=string.Empty;
			// A missing or unreadable file leaves data empty, so no buttons are made.
			try{
				data = File.ReadAllText(Application.persistentDataPath+"/mysongs.txt");
			}catch{}
		}else{
			isMy =0;
			TextAsset txtAsset = (TextAsset)Resources.Load(fileName);
			data = txtAsset.text;
		}
		
		string[] songsArray = data.Split('\n');		
		songs.GetComponent<RectTransform>().position = new Vector3(0,305,5);
		// The height counts every line, empty ones included, at 105 per row.
		songs.GetComponent<RectTransform>().sizeDelta = new Vector2(600, rowHeight*songsArray.Length);
		
		foreach(string s in songsArray){			
			if(s != string.Empty){
				GameObject btn = Instantiate(songButton);
				// The list keeps the trimmed name, while the label shows the raw line.
				mySongs.Add(s.Trim());				
				btn.GetComponent<songButtonScript>().mySong=isMy;
				btn.GetComponent<songButtonScript>().communitySong=0;
				btn.GetComponentInChildren<Text>().text = s;
				btn.transform.SetParent(songs.transform);
				// Rows go down from 305 in steps of 105: 305, 200, 95 and so on.
				btn.transform.position = new Vector3(0,posY,0);
				posY = posY - rowHeight;
			}
		}
		
	}
	
	public void deleteSong(){
		// Tab files are named with spaces turned into underscores, the same scheme TabEditorScript
		// uses when saving.
		System.IO.File.Delete (Application.persistentDataPath + "/" + PlayerPrefs.GetString("song").Replace(' ','_') + ".txt");
		mySongs.Remove(PlayerPrefs.GetString("song"));
		
		System.IO.File.WriteAllText (Application.persistentDataPath+"/mysongs.txt",string.Join("\n", mySongs.ToArray()));
		// This one assignment sets both the label and the pref to the same default name.
		PlayerPrefs.SetString("song",tunename.GetComponentInChildren<Text>().text = "Fahret Hin");
		PlayerPrefs.SetInt("mysong",0);		
		PlayerPrefs.Save();
		GetMySongs();
	}
	
	public void editSong(){		
		// TabEditorScript reads song2edit and editsong in Start, loads that file and then clears
		// both prefs.
		PlayerPrefs.SetString("song2edit",tunename.GetComponentInChildren<Text>().text);
		PlayerPrefs.SetInt("mysong",1);
		PlayerPrefs.SetInt("editsong",1);
		PlayerPrefs.Save();
		OpenTabEdtor();
	}
	
	public void OpenMenu()
	{
	  SceneManager.LoadScene("Menu");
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

    public void OpenTabEdtor()
	{
	  SceneManager.LoadScene("TabEditor");
	}
	
	public void OpenCommunity(){
		SceneManager.LoadScene("Community");
	}
}
