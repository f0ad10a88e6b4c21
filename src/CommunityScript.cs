/*
 * Browses community song tabs held on a web server, lists them as buttons and switches to the
 * other game scenes. Start fetches the page count and the first page. Search, Next and Back call
 * GetTabs again with the current pageNumber and search text. GetTabs clears the shared tabs
 * dictionary and the songs container each time, then rebuilds both from the response. DeleteSong
 * asks the server to remove the stored community song, signing the request with an MD5 of the
 * device id plus secretKey.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;

public class CommunityScript : MonoBehaviour
{
    public GameObject songButton;
    public GameObject seditSongButton;
    public GameObject btnDelete;
    public GameObject songs;
    public Text tunename;
    public Text contributer;
    public Text rating;
    public Text ratedBy;
    public Text textSong2Search;
    public Dictionary<int,Tab> tabs;
    IEnumerator coroutine;
    private static string site = "http://www.songtabs.example/";
    /// <summary>
    /// Server count divided by ten; Next uses it as the upper bound for pageNumber.
    /// </summary>
    int pages;
    int pageNumber;
    string secretKey = "YOUR_SECRET_KEY"; // Edit this value and make sure it's the same as the server
    // Use this for initialization
    void Start()
    {
        btnDelete.GetComponent<Image>().color = Color.gray;

        tabs = new Dictionary<int, Tab>();
        // GetPages only sets pages once its request finishes, so the log below prints whatever
        // value pages holds at that moment.
        StartCoroutine(GetPages());
        Debug.Log("pages:"+pages);
        StartCoroutine(GetTabs(string.Empty));
        tunename.text = PlayerPrefs.GetString("song", "");
    }
    // Update is called once per frame
    void Update()
    {
       
    }
    public void SearchSong ()
    {
        if(textSong2Search.text != string.Empty)
        {
            StartCoroutine(GetTabs(textSong2Search.text));
        }
    }

    IEnumerator GetPages ()
    {
        UnityWebRequest response = UnityWebRequest.Get(site + "getPages.php");
        yield return response.Send();
        if (response.responseCode == 200)
        {
            int.TryParse(response.downloadHandler.text, out pages);
            // Integer division, so a count of 37 gives 3.
            pages /= 10;
        }
    }

    public void Next()
    {
        // Keeps pageNumber between 0 and pages; the search text is reapplied so paging stays
        // within the same search.
        if (pageNumber < pages)
            pageNumber++;

        if (textSong2Search.text != string.Empty)
            StartCoroutine(GetTabs(textSong2Search.text));
        else
            StartCoroutine(GetTabs(string.Empty));
    }

    public void Back()
    {
        if (pageNumber > 0)
            pageNumber--;

        if (textSong2Search.text != string.Empty)
            StartCoroutine(GetTabs(textSong2Search.text));
        else
            StartCoroutine(GetTabs(string.Empty));
    }

    IEnumerator GetTabs(string songName2Search)
    {
        // Clears existing entries and destroys old buttons before the request, so the list is
        // empty until the response arrives.
        tabs.Clear();
        foreach (Transform child in songs.transform) {
            Destroy(child.gameObject);
        }
        WWWForm form = new WWWForm();
        if(songName2Search != string.Empty)
        {
            form.AddField("tab_name", songName2Search);
        }
        form.AddField("page", pageNumber.ToString());
        UnityWebRequest response = UnityWebRequest.Post(site + "getTabs.php", form);
        yield return response.Send();

        if (response.responseCode == 200)
        {
            // Splits on '{' and keeps only pieces that start with a tab_id key; each one is
            // re-prefixed with '{', cut at its first ']' and parsed as a Tab.
            string[] jsonParts = response.downloadHandler.text.Split('{');
            foreach (var item in jsonParts)
            {                
                if (item.StartsWith("\"tab_id"))
                {
                    Tab tab = JsonUtility.FromJson<Tab>("{" + item.Substring(0, item.IndexOf(']')));
                    // Dictionary.Add throws if two records share a tab_id.
                    tabs.Add(tab.tab_id, tab);
                }
            }

            float rowHeight = 105f;
            // The content height fits every row: three tabs give 315 units.
            songs.GetComponent<RectTransform>().sizeDelta = new Vector2(600, rowHeight * tabs.Count);
            float position = 0f;
            foreach (var item in tabs.Values)
            { 
                GameObject songbutton = Instantiate(songButton);
                songbutton.GetComponent<songButtonScript>().mySong = 0;
                songbutton.GetComponent<songButtonScript>().contributer = item.tab_contributer;
                songbutton.GetComponent<songButtonScript>().rating = item.tab_rating;
                songbutton.GetComponent<songButtonScript>().ratedBy = item.tab_raters;
                songbutton.GetComponent<songButtonScript>().tabs = item.tab_data;
                songbutton.GetComponent<songButtonScript>().communitySong = item.tab_id;
                songbutton.GetComponent<songButtonScript>().device_id = item.device_id;
                songbutton.GetComponentInChildren<Text>().text = item.tab_name.Trim();
                songbutton.transform.SetParent(songs.transform);
                // Rows go at 0, -105, -210 and so on, downward from the top.
                coroutine = setSongLocation(songbutton, new Vector3(0, position, 0));
                StartCoroutine(coroutine);
                position -= rowHeight;
            }
        }        
    }

    IEnumerator setSongLocation(GameObject btnSong, Vector3 position)
    {
        // The position is applied after the frame ends, once the button has been parented into
        // songs.
        yield return new WaitForEndOfFrame();
        btnSong.transform.localPosition = position;
    }

    public void OpenMenu ()
    {
        SceneManager.LoadScene("Menu");
    }
    public void openHarpWithSong()
    {
        PlayerPrefs.SetInt("freeplay", 0);
        PlayerPrefs.Save();
        SceneManager.LoadScene("HarpPro");
    }

    public void openHarpArcadeWithSong()
    {
        PlayerPrefs.SetInt("freeplay", 0);
        PlayerPrefs.Save();
        SceneManager.LoadScene("HarpArcade");
    }

    public void OpenTabEdtor ()
    {
        SceneManager.LoadScene("TabEditor");
    }

    public void DeleteSong ()
    {
        // Deletion only runs when the button is white; Start makes it gray.
        if(btnDelete.GetComponent<Image>().color == Color.white)
        {
            // The delete and reload coroutines are both started here without waiting for each
            // other; the stored song then falls back to a default name.
            StartCoroutine(DeleteSongFromServer());
            StartCoroutine(GetTabs(string.Empty));
            PlayerPrefs.SetInt("communitysong", 0);
            PlayerPrefs.SetString("song", "Fahret Hin");
            PlayerPrefs.Save();
        }
    }

    public string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
        // Convert the hash bytes to a string (base 16)
        string hashString = "";
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, so 0x0a gives "0a".
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }
    IEnumerator DeleteSongFromServer()
    {       
        WWWForm form = new WWWForm();
        form.AddField("tab_id", PlayerPrefs.GetInt("communitysong"));
        form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
        // The server receives the device id both as is and hashed together with secretKey.
        form.AddField("hash", Md5Sum(SystemInfo.deviceUniqueIdentifier + secretKey));
        UnityWebRequest response = UnityWebRequest.Post(site + "deleteSong.php", form);
        yield return response.Send();
    }
}
