/*
 * Builds a song's tab sequence from button taps. Each entry is kept in songTabs as a length, an x
 * and a note number, such as 2x5, and its on-screen block sits at the same index in
 * songTabsObjects. Blocks are laid out left to right in rows, tracked by tabBoardX, tabBoardY and
 * lineLength. Saving writes the entries, joined by spaces, to a file in persistent storage and
 * adds the name to mysongs.txt; a community save posts them in a form with an MD5 hash. Start can
 * preload a saved song being edited, or a community song held in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random=System.Random;
using System.Security.Cryptography;
using System.Text;

public class TabEditorScript : MonoBehaviour {
	public GameObject saveWindow,errorWindow;
	public GameObject btnLength1,btnLength2,btnLength3,btnLength4,btnLength6,btnLength8;
	public Text txtTabName,txtTabNameError,txtContributer;
	public GameObject tab1,tab2,tab3,tab4,tab5,tab6,tab7,tab8,tab9,tab10;
	public GameObject tabsBoard;
	/// <summary>
	/// Position of the next block and the width already used on the current row; Start sets them to
	/// 10, -10 and 0.
	/// </summary>
	private float tabBoardY,tabBoardX,lineLength;
	private SortedDictionary<string,GameObject> tabs;
	private IEnumerator coroutine;
	List<string> songTabs;
	List<GameObject> songTabsObjects;	
	static string site = "http://www.tabshare.example/";
	private string secretKey = "YOUR_SECRET_KEY";
	/// <summary>
	/// The chosen length as text; setLengthButton sets it to one of 1, 2, 3, 4, 6 or 8.
	/// </summary>
	private string lengthSelected=string.Empty;

	public void addMeToTab(string tab){
		int length;
		// A blank or unparsable value parses to 0, so the length falls back to 2.
		int.TryParse(lengthSelected,out length);
		if(length < 1){
			setLengthButton("2");
			int.TryParse(lengthSelected,out length);
		}
		// The first run of digits is the key into tabs, which holds 1 to 10; any other number
		// makes the lookup throw.
		string tabNum = Regex.Match(tab, @"\d+").Value;
		// Each length unit is 50 wide, so length 2 gives a block 100 wide.
		float objectWidth  = length *50;

		// Wraps when the row would reach 1400. With 1300 used, a 100-wide block moves to a new row
		// 110 lower, and the board grows by 110.
		if(((objectWidth + lineLength) >= 1400)){
			lineLength=0;
			tabBoardY = tabBoardY - 110;
			tabBoardX = 10;
			tabsBoard.GetComponent<RectTransform>().sizeDelta = new Vector2(1500,tabsBoard.GetComponent<RectTransform>().sizeDelta.y+110);
		}
		
		// The block is created at (-1000,-1000), and setNoteLocation moves it to its slot after
		// the frame ends.
		GameObject tabObject = Instantiate(tabs[tabNum] , new Vector3(-1000,-1000,0), Quaternion.identity,tabsBoard.transform);
		tabObject.GetComponent<RectTransform>().sizeDelta = new Vector2(objectWidth,100);
		tabObject.GetComponentInChildren<Text>().text = lengthSelected+"x"+tab;
		songTabs.Add(lengthSelected+"x"+tab);
		songTabsObjects.Add(tabObject);
		coroutine = setNoteLocation (tabObject,new Vector3(tabBoardX,tabBoardY,0));
		StartCoroutine(coroutine);
		lineLength = lineLength+objectWidth;
		// A gap of 10 follows each block.
		tabBoardX=tabBoardX+objectWidth+10;		
	}
		
	public void deleteLastOne(){
		// Needs at least one entry; the text list and the object list are shortened together so
		// they stay aligned.
		songTabs.RemoveAt(songTabs.Count-1);
		GameObject obj = songTabsObjects[songTabsObjects.Count-1];
		// X steps back by the block width and the gap, unless it is at a row start.
		if(tabBoardX != 10){
			tabBoardX = tabBoardX - (obj.GetComponent<RectTransform>().sizeDelta.x+10);
		}
		songTabsObjects.RemoveAt(songTabsObjects.Count-1);
		Destroy (obj);		
	}

	IEnumerator setNoteLocation(GameObject note,Vector3 position){
		yield return new WaitForEndOfFrame();
		note.transform.localPosition = position;	
	}							
	
	public void showSaveWindow(){
		saveWindow.SetActive(true);
	}
	
	public void cancelSave(){
		saveWindow.SetActive(false);
		errorWindow.SetActive(false);
	}

	/// <summary>
	/// Does the same save as saveSong, but takes the name from the error window's field and also
	/// closes that window, so a failed community upload can still be saved locally.
	/// </summary>
	public void saveSongErrWindow()
	{
		if (txtTabNameError.text != string.Empty) {
			List<string> mySongs = new List<string>();
			try {
				// Names are read trimmed; a missing file leaves the list empty.
				foreach (string s in File.ReadAllText (Application.persistentDataPath + "/mysongs.txt").Split('\n')) {
					mySongs.Add(s.Trim());
				}
			} catch {
			}
			
			string fileName = txtTabNameError.text.Trim();
			try {
				// Characters not allowed in file or path names are removed, so the name in
				// mysongs.txt matches the file name apart from spaces.
				string invalid = new string (Path.GetInvalidFileNameChars ()) + new string (Path.GetInvalidPathChars ());
				foreach (char c in invalid) {
					fileName = fileName.Replace (c.ToString (), string.Empty);
				}
			} catch {
			}
			
			// A failed write is swallowed, and the windows stay open.
			try {
				// Saving a name again overwrites its file; the name is added to mysongs.txt only
				// if it is not already there.
				File.WriteAllText (Application.persistentDataPath + "/" + fileName.Replace(" " , "_") + ".txt", string.Join (" ", songTabs.ToArray ()));
				if (!mySongs.Contains (fileName)) {
					mySongs.Add (fileName);
					File.WriteAllText (Application.persistentDataPath + "/mysongs.txt", string.Join ("\n", mySongs.ToArray ()));
				}
				
				saveWindow.SetActive (false);
                errorWindow.SetActive(false);
            } catch {				 
			}
		}
	}

	/// <summary>
	/// Saves under the name in txtTabName; an empty name does nothing.
	/// </summary>
	public void saveSong(){
		if(txtTabName.text != string.Empty){
			
			List<string> mySongs = new List<string>();
			try{
				foreach (string s in File.ReadAllText(Application.persistentDataPath+"/mysongs.txt").Split('\n')) {
					mySongs.Add(s.Trim());
				}
			}catch{}
			
			string fileName = txtTabName.text.Trim();
			try {
				string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
				foreach (char c in invalid) {
					fileName = fileName.Replace(c.ToString(), string.Empty);
				}
			} catch {}
			
			try{
				File.WriteAllText(Application.persistentDataPath+"/"+ fileName.Replace(" " , "_") +".txt", string.Join(" ", songTabs.ToArray()));
				if(!mySongs.Contains(fileName)){		
					mySongs.Add(fileName);
					File.WriteAllText(Application.persistentDataPath+"/mysongs.txt", string.Join("\n", mySongs.ToArray()));
				}
				
				saveWindow.SetActive(false);
			
			}catch{				   
			}     
            
        }    
   }
  
  public void save2Community(){
	  if(txtTabName.text != string.Empty){
		  
		  string fileName = txtTabName.text.Trim();
		    try {
				string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
				foreach (char c in invalid) {
					fileName = fileName.Replace(c.ToString(), string.Empty);			
				}
			} catch {}
		  
		  try{
              StartCoroutine(SaveTabs2Community(fileName,string.Join(" ", songTabs.ToArray())));
          }catch{
        	            	
          }		
	  }	
  }
  
    /// <summary>
    /// Returns the lowercase hex MD5 of the UTF-8 bytes. Each byte is padded to two digits, so 10
    /// becomes 0a, giving 32 characters.
    /// </summary>
    public string Md5Sum(string strToEncrypt){
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		return hashString.PadLeft(32, '0');
	}

  IEnumerator SaveTabs2Community(string tab_name, string tab_data)
  {
      // The hash covers the tab name followed by secretKey.
      string hash = Md5Sum(tab_name +secretKey);
      WWWForm form = new WWWForm();
      form.AddField("tab_name", tab_name);
      form.AddField("tab_data", tab_data);
      // The key is always sent as C.
      form.AddField("tab_key", "C");
      // An empty contributor name is replaced by a fixed default.
      form.AddField("tab_contributer",txtContributer.text == string.Empty ? "harp hero user" : txtContributer.text);
      form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
      form.AddField("hash", hash);
      
      UnityWebRequest response = UnityWebRequest.Post(site + "addTab.php", form);
      yield return response.Send();    
      
      // Any status other than 200 opens the error window, from which saveSongErrWindow can save
      // the song locally.
      if(response.responseCode == 200){
		  saveWindow.SetActive(false);
	  }else{
		saveWindow.SetActive(false);
		errorWindow.SetActive(true);  
	  } 
  }
  
  public void setLengthButton(string length){
	  // Any other value leaves the selection and the button colours unchanged.
	  switch(length){
		  case "1":
			lengthSelected="1";
			SetButtonColor(btnLength1,true);
			SetButtonColor(btnLength2,false);
			SetButtonColor(btnLength3,false);
			SetButtonColor(btnLength4,false);
			SetButtonColor(btnLength6,false);
			SetButtonColor(btnLength8,false);
		  break;
		  case "2":
			lengthSelected="2";
			SetButtonColor(btnLength1,false);
			SetButtonColor(btnLength2,true);
			SetButtonColor(btnLength3,false);
			SetButtonColor(btnLength4,false);
			SetButtonColor(btnLength6,false);
			SetButtonColor(btnLength8,false);
		  break;
		  case "3":
			lengthSelected="3";
			SetButtonColor(btnLength1,false);
			SetButtonColor(btnLength2,false);
			SetButtonColor(btnLength3,true);
			SetButtonColor(btnLength4,false);
			SetButtonColor(btnLength6,false);
			SetButtonColor(btnLength8,false);
		  break;
		  case "4":
			lengthSelected="4";
			SetButtonColor(btnLength1,false);
			SetButtonColor(btnLength2,false);
			SetButtonColor(btnLength3,false);
			SetButtonColor(btnLength4,true);
			SetButtonColor(btnLength6,false);
			SetButtonColor(btnLength8,false);
		  break;
		  case "6":
			lengthSelected="6";
			SetButtonColor(btnLength1,false);
			SetButtonColor(btnLength2,false);
			SetButtonColor(btnLength3,false);
			SetButtonColor(btnLength4,false);
			SetButtonColor(btnLength6,true);
			SetButtonColor(btnLength8,false);
		  break;
		  case "8":
			lengthSelected="8";
			SetButtonColor(btnLength1,false);
			SetButtonColor(btnLength2,false);
			SetButtonColor(btnLength3,false);
			SetButtonColor(btnLength4,false);
			SetButtonColor(btnLength6,false);
			SetButtonColor(btnLength8,true);
		  break;
	  }
  }
	
  private void SetButtonColor(GameObject btn,bool selected){
		if(selected)
			btn.GetComponent<Image>().color = Color.gray;			
		else
			btn.GetComponent<Image>().color = Color.white;			
	}
  
  void Start () {
		errorWindow.SetActive(false);
		saveWindow.SetActive(false);
		setLengthButton("2");
		
		// The keys are the note numbers, as text, that addMeToTab pulls out of a tab name.
		tabs = new SortedDictionary<string, GameObject>();
		tabs.Add("1",tab1);
		tabs.Add("2",tab2);
		tabs.Add("3",tab3);
		tabs.Add("4",tab4);
		tabs.Add("5",tab5);
		tabs.Add("6",tab6);
		tabs.Add("7",tab7);
		tabs.Add("8",tab8);
		tabs.Add("9",tab9);
		tabs.Add("10",tab10);
		
		tabBoardX = 10;
		tabBoardY = -10;
		lineLength = 0;

		songTabs = new List<string>();
		songTabsObjects = new List<GameObject>();
		
		if(PlayerPrefs.GetInt("editsong",0) == 1){
			
			string song2edit = PlayerPrefs.GetString("song2edit");
			// Tab files use underscores in place of spaces, matching saveSong.
			string fileName = song2edit.Replace(' ' , '_').Trim();
			
			string tabsData = File.ReadAllText(Application.persistentDataPath+"/"+ fileName +".txt");			
			List<string> tabsList = tabsData.Split(' ').ToList();
			foreach(string s in tabsList){
				// Each entry splits on x, so 2x5 sets length 2 and adds note 5. lengthSelected is
				// set directly so that addMeToTab uses the saved length.
				string[] tab = s.Split('x');
					lengthSelected = tab[0];
					addMeToTab(tab[1]);
			}
						
			// Clears the edit request and points song at the edited name, so the selector treats
			// it as the user's own song.
			PlayerPrefs.SetString("song2edit",string.Empty);
			PlayerPrefs.SetInt("mysong",1);
			PlayerPrefs.SetString("song", song2edit);
			
			PlayerPrefs.SetInt("editsong",0);		
			
			PlayerPrefs.Save();	
			
		}else{
			if(PlayerPrefs.GetInt("communitysong",0) != 0 ){					
				// Community entries use the same length, x, note format; each add is wrapped so a
				// malformed entry is skipped.
				string tabsData = PlayerPrefs.GetString("tabs",string.Empty);		
				List<string> tabsList = tabsData.Split(' ').ToList();
				foreach(string s in tabsList){
					string[] tab = s.Split('x');
						lengthSelected = tab[0];
						try{
							addMeToTab(tab[1]);
						}catch{}								
				}
			}	
		}
	}
  
	public void OpenMenu()
	{
	  SceneManager.LoadScene("Menu");
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{			
			OpenMenu();			
		}	
	}
}
