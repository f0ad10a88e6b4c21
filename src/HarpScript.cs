/*
 * Listens to the microphone, turns each audio frame into a MIDI note number and shows that note as
 * a labelled, coloured marker on a harmonica layout, with up to 30 seconds of recording and
 * playback. Awake sets the mode from the active scene. Start asks for microphone permission and
 * sizes the buffers. Update then runs each frame: a volume gate, pitch detection, a running mode
 * over recent detections, and a draw method chosen by the stored key. Recording, playback and the
 * mic button all share one AudioSource and the listening, isRecording and isPlaying flags, so each
 * of them stops or restarts the microphone in a fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using PitchDetector;
using UnityEngine.Advertisements;
public class HarpScript : MonoBehaviour  {
    /// <summary>
    /// Static, so every instance shares it; Awake overwrites it from the active scene's name on
    /// each load.
    /// </summary>
    public static bool isArcade = false;
	/// <summary>
	/// Marker moved onto the detected note's position; circle2 is a second marker that only the "3"
	/// note brings into view.
	/// </summary>
	public GameObject circle;
    public GameObject circle2;
    /// <summary>
    /// Second label, paired with circle2. setNotePlaying and the draw methods place it beside
    /// notePlaying for "3" and park it elsewhere for every other note.
    /// </summary>
    public GameObject notePlaying2;
    public GameObject micButton;
    /// <summary>
    /// Label for the current note: its child Text and its tag hold the note string, and the draw
    /// methods set its Button normal colour.
    /// </summary>
    public GameObject notePlaying;
    public GameObject btnRecord;
	public GameObject btnPlay;
	/// <summary>
	/// Swapped onto micButton by micPressed to show whether listening is on.
	/// </summary>
	public Sprite micOn;
	public Sprite micOff;
	/// <summary>
	/// Shown on both btnRecord and btnPlay while their action runs; spritePlay and spriteRecord put
	/// them back.
	/// </summary>
	public Sprite spriteStop;
	public Sprite spritePlay;
	public Sprite spriteRecord;
    /// <summary>
    /// Shows the remaining time: recordTimer × 0.033, so 30 s gives 0.99 and the bar shrinks to 0
    /// as the countdown ends.
    /// </summary>
    public Scrollbar recordScrollBar;
    /// <summary>
    /// Its exposed "masterVolume" parameter is set to -80 by setUpMic while listening and to 15 by
    /// PlayLastRec during playback.
    /// </summary>
    public AudioMixer audioMixer;
    /// <summary>
    /// Replaces the background sprite at Start when the stored key is "a" and the scene is not
    /// arcade.
    /// </summary>
    public Sprite harmonicaA;
    public GameObject background;
    /// <summary>
    /// While this object is active in the hierarchy, Update returns at once, so detection and both
    /// countdowns stop.
    /// </summary>
    public GameObject gameOverScreen;
    
    /// <summary>
    /// Number of ring-buffer slots the mode is taken over. findMode clamps it to
    /// maxDetectionsAllowed, because detectionsMade has only that many slots.
    /// </summary>
    public int cumulativeDetections = 5;
    bool isPlaying;
    bool isRecording;
    /// <summary>
    /// Seconds left in the current recording or playback, counted down from 30 by Update.
    /// </summary>
    float recordTimer;

    /* Input detection variables */
    Detector pitchDetector;
    /// <summary>
    /// Filled by GetMicCaps; maxFreq is then passed to Microphone.Start as the sample rate.
    /// </summary>
    int minFreq;
    int maxFreq;
    /// <summary>
    /// One analysis window of output samples. It is allocated in Start only when a microphone is
    /// available.
    /// </summary>
    float[] data;
    int maxDetectionsAllowed = 50;
    /// <summary>
    /// Ring buffer of recent MIDI detections. Only the first cumulativeDetections slots are used,
    /// and detectionPointer is the next slot to overwrite.
    /// </summary>
    int[] detectionsMade;
    int detectionPointer;
    /// <summary>
    /// Public copy of the mode, written on each frame that passes the volume gate.
    /// </summary>
    public int currentDetectedNote = 0;
    string currentDetectedNoteName;
    public int pitchTimeInterval = 400; /* in miliseconds, with "pitchInterval" the time interval for pitch detection*/
    float refValue = 0.1f; /* RMS value for 0 dB, used in pitch detection algorithm*/
    /// <summary>
    /// Frames below this level, measured against refValue, count as silence. With refValue 0.1, an
    /// RMS of 0.01 gives -20 dB and is hidden, while 0.02 gives about -14 dB and passes.
    /// </summary>
    public float minVolumeDB = -17.0f;
    /// <summary>
    /// False while the mic is switched off and during playback; Update then skips detection and
    /// runs the playback countdown instead.
    /// </summary>
    bool listening = true;
    /// <summary>
    /// True after silence, a hidden note or while not listening, so the next shown note is appended
    /// to recordedNotes even if it matches lastNote.
    /// </summary>
    bool nextNote = true;

    /// <summary>
    /// Space-separated note labels captured while recording; StartRecording clears it.
    /// </summary>
    string recordedNotes = string.Empty;
    /// <summary>
    /// Stays null unless Start gets permission and finds a device; Update uses it as the readiness
    /// check before touching data or detectionsMade.
    /// </summary>
    public string selectedDevice { get; private set; }
    /// <summary>
    /// Label shown most recently; setNotePlaying compares against it to skip repeats while
    /// recording.
    /// </summary>
    string lastNote = string.Empty;
    public static bool isTutorial;
    float lastNoteTime;
    /// <summary>
    /// Selects the note table in Update: "a" uses the A tables, "c" the C tables, and any other
    /// value draws nothing.
    /// </summary>
    string key = "c";

    /// <summary>
    /// Clip kept by SaveLastRec and played by PlayLastRec.
    /// </summary>
    AudioClip lastRecord;
    /// <summary>
    /// Runs before Start: it prepares the detector at the output sample rate and derives the arcade
    /// and tutorial flags from the scene.
    /// </summary>
    private void Awake()
    {
        pitchDetector = new Detector();
        pitchDetector.setSampleRate(AudioSettings.outputSampleRate);
        // Keeps the screen awake, since detection needs no touch input and the display would
        // otherwise dim during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Only "HarpArcade" sets isArcade, and only "Taturial" sets isTutorial; any other scene
        // clears both. Either flag sends drawing to the arcade layouts.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "HarpArcade")
            isArcade = true; 
        else
        {
            isArcade = false;
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Taturial")
                isTutorial = true;
            else
                isTutorial = false;
        }
    }

    /// <summary>
    /// A coroutine, so the permission request can yield. If permission is denied or no device
    /// exists, nothing is allocated and Update keeps returning early.
    /// </summary>
    IEnumerator Start()
    {
        key = PlayerPrefs.GetString("key", "c");
        isPlaying = false;
        if (!isArcade && key.Equals("a"))
            background.GetComponent<SpriteRenderer>().sprite = harmonicaA;
        // Waits until the user answers the microphone permission request.
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);

        if (Application.HasUserAuthorization(UserAuthorization.Microphone) && Microphone.devices.Length > 0)
        {           
            // The first listed device is used; no other device is chosen anywhere.
            selectedDevice = Microphone.devices[0];
            GetMicCaps();
            // The audio source is looping over the 10 sec recording defined in StartMicrophone(). FFT sample size = pitchTimeInterval
            int numSamples = (int)Mathf.Round(AudioSettings.outputSampleRate * pitchTimeInterval / 1000.0f);
            data = new float[numSamples];
            detectionsMade = new int[maxDetectionsAllowed];
            // Starts the 10 s looping mic clip through the AudioSource, so that GetOutputData has
            // live input to read.
            setUpMic();
        }
    }

    /// <summary>
    /// Per frame: it runs the record countdown, then the volume gate, pitch detection, mode and
    /// drawing while listening, or the playback countdown while not listening.
    /// </summary>
    void Update()
    {
        if (gameOverScreen.activeInHierarchy)
            return;
       
        if (listening)
        {
            // No microphone was set up, so data and detectionsMade are still null.
            if (selectedDevice == null)
                return;

            if (isRecording)
            {
                // The recording stops itself when the 30 s timer runs out, keeping the clip first.
                recordTimer -= Time.deltaTime;
                recordScrollBar.size = recordTimer * 0.033f;
                if (recordTimer < 0)
                {
                    SaveLastRec();
                    StopRecording();
                }
            }

            GetComponent<AudioSource>().GetOutputData(data, 0); /*this generates the input signal from the mic*/
            GetComponent<AudioSource>().GetOutputData(data, 0);

            /*volume comparison*/
            float audioVolSum = 0.0f;
            // Sum of squares for the RMS level; a silent window gives RMS 0, so Log10 returns
            // negative infinity, which always falls below minVolumeDB.
            for (int i = 0; i < data.Length; i++)
                audioVolSum += data[i] * data[i];

            float RMS_amp = Mathf.Sqrt(audioVolSum / data.Length);
            float dB = 20 * Mathf.Log10(RMS_amp / refValue); /*to dB range*/

            if (dB < minVolumeDB)
            {
                // Quiet frames hide the markers and return before detection, so they add nothing
                // to detectionsMade.
                hideNotes();
                return;
            }

            pitchDetector.DetectPitch(data);
            int pitchMidi = pitchDetector.lastMidiNote(0); /* last midi note with Yin*/
            // The mode is taken before this frame's pitch is stored, so the note drawn is the most
            // common value among the previously stored detections, not the newest one alone.
            int mode = findMode();
            currentDetectedNote = mode;
            Debug.Log(mode);

            // Both draw methods pass on to the arcade layout when isArcade or isTutorial is set.
            switch (key)
            {
                case "a": drawNoteA(mode);
                    break;
                case "c": drawNote(mode);
                    break;
            }

            // Ring-buffer write: with cumulativeDetections 5 and detectionPointer 4, slot 4 is
            // written and the pointer wraps from 5 to 0.
            detectionsMade[detectionPointer++] = pitchMidi;
            detectionPointer %= cumulativeDetections;
        }
        else
        {
            // While not listening, the next shown note always counts as new once listening
            // resumes.
            nextNote = true;

            // The countdown only advances while the source reports it is not playing, and
            // StopPlaying then returns to listening.
            if (isPlaying && !GetComponent<AudioSource>().isPlaying)
            {
                recordTimer -= Time.deltaTime;
                recordScrollBar.size = recordTimer * 0.033f;
                if (recordTimer < 0)
                    StopPlaying();
            }
        }
    }

    /// <summary>
    /// Resets the record button and bar, then ends the recording clip and starts a fresh 10 s
    /// listening loop via setUpMic.
    /// </summary>
    void StopRecording()
    {
        btnRecord.GetComponent<Image>().sprite = spriteRecord;
        isRecording = false;
        recordScrollBar.size = 0.0f;
        StopMicrophone();
		// setUpMic assigns a new clip to the source, so a clip already kept in lastRecord is not
		// replaced.
		setUpMic();
	}

    /// <summary>
    /// Moves both markers to one parking coordinate and hides both labels; it also marks the next
    /// note as new.
    /// </summary>
    void hideNotes()
    {
        nextNote = true;
        Vector3 temp = circle.transform.position;
        temp.y = -1620.0f;
        temp.x = 1600.0f;
        circle.transform.position = temp;
        circle2.transform.position = temp;
        setNotePlaying(string.Empty, false);
    }
    /// <summary>
    /// Shows or hides the note labels and, while recording, appends each newly shown note to
    /// recordedNotes.
    /// </summary>
    void setNotePlaying(string noteStr, bool show)
    {
        if (show)
        {
            notePlaying.GetComponentInChildren<Text>().text = noteStr;
            notePlaying.tag = noteStr;
            // A note is appended only when it follows silence or differs from lastNote: frames
            // "4","4",silence,"4" give "4 4 ", and "4","5" gives "4 5 ".
            if (isRecording && (nextNote || lastNote != noteStr))
                recordedNotes += noteStr + " ";
            nextNote = false;
            lastNote = noteStr;
            // Fixed label spots for the plain layout. The arcade draw methods overwrite these
            // positions after this call returns.
            if (!isArcade)
            {
                notePlaying.transform.position = new Vector3(755, 250, 0);
          
                // Only "3" puts the second label at the same spot as the first; every other note
                // parks it aside.
                if (Equals(noteStr, "3"))
                {
                    notePlaying2.transform.position = new Vector3(755, 250, 0);
                    notePlaying2.tag = "-2";
                }
                else
                {
                    notePlaying2.transform.position = new Vector3(1755, 250, 0);
                    notePlaying2.tag = "-2";
                }
            }
        }
        else
        {
            // Hidden labels are moved to a shared parking position, and the next shown note counts
            // as new.
            nextNote = true;
            notePlaying.transform.position = new Vector3(1755, -620, 0);
            notePlaying2.transform.position = new Vector3(1755, -620, 0);
        }
    }
    /// <summary>
    /// Arcade and tutorial layout for the C key: each MIDI note maps to a hole column x, a label
    /// and a colour, with every note on the single row y = -406.
    /// </summary>
    void drawNoteArcade(int note)
    {
        bool doubleNote = false;
        string color = "#98AA39"; /*grey = nonexistent*/
        // Starts from circle's own position, so z is kept and only x and y are replaced.
        Vector3 position = circle.transform.position; position.y = -406; /*first level by default*/
        // Several notes share one column x; only the label and the recordedNotes entry tell them
        // apart.
        switch (note)
        {
            case (60):
                position.x = -625;
                setNotePlaying("1", true);
                color = "#F75353";
                break;
            case (61):
                position.x = -625;
                setNotePlaying("-1'", true);
                color = "#F75353";
                break;
            case (62):
                position.x = -625;
                setNotePlaying("-1", true);
                color = "#F75353";
                break;
            case (64):
                position.x = -492;
                setNotePlaying("2", true);
                color = "#F7EC53";
                break;
            case (66):
                position.x = -492;
                setNotePlaying("-2'", true);
                color = "#F7EC53";
                break;
            case (65):
                position.x = -492;
                setNotePlaying("-2''", true);
                color = "#F7EC53";
                break;
            case (70):
                position.x = -350;
                setNotePlaying("-3'", true);
                color = "#53F762";
                doubleNote = false;
                break;
            case (69):
                position.x = -350;
                setNotePlaying("-3''", true);
                color = "#53F762";
              
                break;
            case (68):
                position.x = -350;
                setNotePlaying("-3'''", true);
                color = "#53F762";
                break;
            case (67):
                position.x = -350;
                setNotePlaying("3", true);
                color = "#53F762";
                // Only "3" sets doubleNote, which places the second label and marker on the column
                // also used for "2" (x = -492).
                doubleNote = true;
                break;
            case (71):
                position.x = -350;
                setNotePlaying("-3", true);
                color = "#53F762";
                break;
            case (74):
                position.x = -214;
                setNotePlaying("-4", true);
                color = "#53F7F2";
                break;
            case (73):
                position.x = -214;
                setNotePlaying("-4'", true);
                color = "#53F7F2";
                break;
            case (72):
                position.x = -214;
                setNotePlaying("4", true);
                color = "#53F7F2";
                break;
            case (76):
                position.x = -72;
                setNotePlaying("5", true);
                color = "#5398F7";
                break;
            case (77):
                position.x = -72;
                setNotePlaying("-5", true);
                color = "#5398F7";
                break;
            case (81):
                position.x = 61;
                setNotePlaying("-6", true);
                color = "#9E53F7";
                break;
            case (79):
                position.x = 61;
                setNotePlaying("6", true);
                color = "#9E53F7";
                break;
            case (80):
                position.x = 61;
                setNotePlaying("-6'", true);
                color = "#9E53F7";
                break;
            case (84):
                position.x = 199;
                setNotePlaying("7", true);
                color = "#F753EC";
                break;
            case (83):
                position.x = 199;
                setNotePlaying("-7", true);
                color = "#F753EC";
                break;
            case (86):
                position.x = 335;
                setNotePlaying("-8", true);
                color = "#F45291";
                break;
            case (88):
                position.x = 335;
                setNotePlaying("8", true);
                color = "#F45291";
                break;
            case (87):
                position.x = 335;
                setNotePlaying("8'", true);
                color = "#F45291";
                break;
            case (90):
                position.x = 465;
                setNotePlaying("9'", true);
                color = "#98AA39";
                break;
            case (89):
                position.x = 465;
                setNotePlaying("-9", true);
                color = "#98AA39";
                break;
            case (91):
                position.x = 465;
                setNotePlaying("9", true);
                color = "#98AA39";
                break;
            case (96):
                position.x = 592;
                setNotePlaying("10", true);
                color = "#8539AA";
                break;
            case (93):
                position.x = 592;
                setNotePlaying("-10", true);
                color = "#8539AA";
                break;
            case (94):
                position.x = 592;
                setNotePlaying("10''", true);
                color = "#8539AA";
                break;
            case (95):
                position.x = 592;
                setNotePlaying("10'", true);
                color = "#8539AA";
                break;
            // Unmapped notes, including the 0 that findMode returns from an empty buffer, hide the
            // labels and drop the marker to y = -620 while keeping its x.
            default:
                position.y = -620;
                setNotePlaying(string.Empty, false);
                break;
        }

        // Applies the chosen hex colour to the label's Button normal colour.
        Color newCol = new Color();
        ColorUtility.TryParseHtmlString(color, out newCol);
        ColorBlock colorBlock = notePlaying.GetComponent<Button>().colors;
        colorBlock.normalColor = newCol;
        notePlaying.GetComponent<Button>().colors = colorBlock;
        // Run after setNotePlaying, so the arcade position here replaces the fixed position set
        // there.
        notePlaying.transform.position = new Vector3(position.x, position.y, notePlaying.transform.position.z);
        circle.transform.position = new Vector3(position.x, position.y, circle.transform.position.z);
        // Without doubleNote, the second label and marker go to a parking position of x = -1492, y
        // = -620.
        if (doubleNote)
        {
            notePlaying2.transform.position = new Vector3(-492, position.y, notePlaying.transform.position.z);
            circle2.transform.position = new Vector3(-492, position.y, circle.transform.position.z);
        }
        else
        {
            notePlaying2.transform.position = new Vector3(-1492, -620, notePlaying.transform.position.z);
            circle2.transform.position = new Vector3(-1492, -620, circle.transform.position.z);
        }
    }

    /// <summary>
    /// Same arcade layout as drawNoteArcade, with every MIDI number 3 lower: C-key 60 "1" becomes
    /// 57 here, and 67 "3" becomes 64.
    /// </summary>
    void drawNoteArcadeA(int note)
    {
        bool doubleNote = false;
        string color = "#98AA39"; /*grey = nonexistent*/
        Vector3 position = circle.transform.position; position.y = -406; /*first level by default*/
        switch (note)
        {
            case (57):
                position.x = -625;
                setNotePlaying("1", true);
                color = "#F75353";
                break;
            case (58):
                position.x = -625;
                setNotePlaying("-1'", true);
                color = "#F75353";
                break;
            case (59):
                position.x = -625;
                setNotePlaying("-1", true);
                color = "#F75353";
                break;
            case (61):
                position.x = -492;
                setNotePlaying("2", true);
                color = "#F7EC53";
                break;
            case (63):
                position.x = -492;
                setNotePlaying("-2'", true);
                color = "#F7EC53";
                break;
            case (62):
                position.x = -492;
                setNotePlaying("-2''", true);
                color = "#F7EC53";
                break;
            case (67):
                position.x = -350;
                setNotePlaying("-3'", true);
                color = "#53F762";
                doubleNote = false;
                break;
            case (66):
                position.x = -350;
                setNotePlaying("-3''", true);
                color = "#53F762";
                break;
            case (65):
                position.x = -350;
                setNotePlaying("-3'''", true);
                color = "#53F762";
                break;
            case (64):
                position.x = -350;
                setNotePlaying("3", true);
                color = "#53F762";
                doubleNote = true;
                break;
            case (68):
                position.x = -350;
                setNotePlaying("-3", true);
                color = "#53F762";
                break;
            case (71):
                position.x = -214;
                setNotePlaying("-4", true);
                color = "#53F7F2";
                break;
            case (70):
                position.x = -214;
                setNotePlaying("-4'", true);
                color = "#53F7F2";
                break;
            case (69):
                position.x = -214;
                setNotePlaying("4", true);
                color = "#53F7F2";
                break;
            case (73):
                position.x = -72;
                setNotePlaying("5", true);
                color = "#5398F7";
                break;
            case (74):
                position.x = -72;
                setNotePlaying("-5", true);
                color = "#5398F7";
                break;
            case (78):
                position.x = 61;
                setNotePlaying("-6", true);
                color = "#9E53F7";
                break;
            case (76):
                position.x = 61;
                setNotePlaying("6", true);
                color = "#9E53F7";
                break;
            case (77):
                position.x = 61;
                setNotePlaying("-6'", true);
                color = "#9E53F7";
                break;
            case (81):
                position.x = 199;
                setNotePlaying("7", true);
                color = "#F753EC";
                break;
            case (80):
                position.x = 199;
                setNotePlaying("-7", true);
                color = "#F753EC";
                break;
            case (83):
                position.x = 335;
                setNotePlaying("-8", true);
                color = "#F45291";
                break;
            case (85):
                position.x = 335;
                setNotePlaying("8", true);
                color = "#F45291";
                break;
            case (84):
                position.x = 335;
                setNotePlaying("8'", true);
                color = "#F45291";
                break;
            case (87):
                position.x = 465;
                setNotePlaying("9'", true);
                color = "#98AA39";
                break;
            case (86):
                position.x = 465;
                setNotePlaying("-9", true);
                color = "#98AA39";
                break;
            case (88):
                position.x = 465;
                setNotePlaying("9", true);
                color = "#98AA39";
                break;
            case (93):
                position.x = 592;
                setNotePlaying("10", true);
                color = "#8539AA";
                break;
            case (90):
                position.x = 592;
                setNotePlaying("-10", true);
                color = "#8539AA";
                break;
            case (91):
                position.x = 592;
                setNotePlaying("10''", true);
                color = "#8539AA";
                break;
            case (92):
                position.x = 592;
                setNotePlaying("10'", true);
                color = "#8539AA";
                break;
            default:
                position.y = -620;
                setNotePlaying(string.Empty, false);
                break;
        }

        Color newCol = new Color();
        ColorUtility.TryParseHtmlString(color, out newCol);
        ColorBlock colorBlock = notePlaying.GetComponent<Button>().colors;
        colorBlock.normalColor = newCol;
        notePlaying.GetComponent<Button>().colors = colorBlock;
        notePlaying.transform.position = new Vector3(position.x, position.y, notePlaying.transform.position.z);
        circle.transform.position = new Vector3(position.x, position.y, circle.transform.position.z);
        if (doubleNote)
        {
            notePlaying2.transform.position = new Vector3(-492, position.y, notePlaying.transform.position.z);
            circle2.transform.position = new Vector3(-492, position.y, circle.transform.position.z);
        }
        else
        {
            notePlaying2.transform.position = new Vector3(-1492, -620, notePlaying.transform.position.z);
            circle2.transform.position = new Vector3(-1492, -620, circle.transform.position.z);
        }
    }

    /// <summary>
    /// Plain layout for the A key, three semitones below drawNote: "1" is 57 instead of 60 and "10"
    /// is 93 instead of 96. The arcade and tutorial scenes go to drawNoteArcadeA instead.
    /// </summary>
    void drawNoteA(int note)
    {
        if (isArcade || isTutorial)
        {
            drawNoteArcadeA(note);
            return;
        }

        bool doubleNote = false;
        string color = "#98AA39"; /*grey = nonexistent*/
        // Only circle is positioned here; the labels keep the spot that setNotePlaying gave them.
        Vector3 position = circle.transform.position; 
        switch (note)
        {
            // Row y = -135 holds the unprefixed labels 1–10, and y = -272 holds the "-" labels.
            // Primed labels sit above (y = -65 and 1) or below (y = -348, -411 and -474), one step
            // further for each extra prime.
            case (57):
                position.y = -135; position.x = -614;
                setNotePlaying("1", true);
                color = "#F75353";
                break;
            case (61):
                position.y = -135; position.x = -475;
                setNotePlaying("2", true);
                color = "#F7EC53";
                break;
            case (64):
                position.y = -135; position.x = -339;
                setNotePlaying("3", true);
                color = "#53F762";
                doubleNote = true;
                break;
            case (69):
                position.y = -135; position.x = -203;
                setNotePlaying("4", true);
                color = "#53F7F2";
                break;
            case (73):
                position.y = -135; position.x = -64;
                setNotePlaying("5", true);
                color = "#5398F7";
                break;
            case (76):
                position.y = -135; position.x = 75;
                setNotePlaying("6", true);
                color = "#9E53F7";
                break;
            case (81):
                position.y = -135; position.x = 211;
                setNotePlaying("7", true);
                color = "#F753EC";
                break;
            case (85):
                position.y = -135; position.x = 347;
                setNotePlaying("8", true);
                color = "#F45291";
                break;
            case (88):
                position.y = -135; position.x = 474;
                setNotePlaying("9", true);
                color = "#98AA39";
                break;
            case (93):
                position.y = -135; position.x = 604;
                setNotePlaying("10", true);
                color = "#8539AA";
                break;
            case (59):
                position.y = -272; position.x = -615;
                setNotePlaying("-1", true);
                color = "#F75353";
                break;
            case (68):
                position.y = -272; position.x = -340;
                setNotePlaying("-3", true);
                color = "#53F762";
                break;
            case (71):
                position.y = -272; position.x = -201;
                setNotePlaying("-4", true);
                color = "#53F7F2";
                break;
            case (74):
                position.y = -272; position.x = -62;
                setNotePlaying("-5", true);
                color = "#5398F7";
                break;
            case (78):
                position.y = -272; position.x = 74;
                setNotePlaying("-6", true);
                color = "#9E53F7";
                break;
            case (80):
                position.y = -272; position.x = 210;
                setNotePlaying("-7", true);
                color = "#F753EC";
                break;
            case (83):
                position.y = -272; position.x = 349;
                setNotePlaying("-8", true);
                color = "#F45291";
                break;
            case (86):
                position.y = -272; position.x = 473;
                setNotePlaying("-9", true);
                color = "#98AA39";
                break;
            case (90):
                position.y = -272; position.x = 603;
                setNotePlaying("-10", true);
                color = "#8539AA";
                break;
            
            case (84):
                position.y = -65; position.x = 348;
                setNotePlaying("8'", true);
                color = "#F45291";
                break;
            case (87):
                position.y = -65; position.x = 477;
                setNotePlaying("9'", true);
                color = "#98AA39";
                break;
            case (92):
                position.y = -65; position.x = 603;
                setNotePlaying("10'", true);
                color = "#8539AA";
                break;
            case (91):
                position.y = 1; position.x = 603;
                setNotePlaying("10''", true);
                color = "#8539AA";
                break;
            case (70):
                position.y = -348; position.x = -202;
                setNotePlaying("-4'", true);
                color = "#53F7F2";
                break;
            case (58):
                position.y = -348; position.x = -614;
                setNotePlaying("-1'", true);
                color = "#F75353";
                break;
            case (63):
                position.y = -348; position.x = -474;
                setNotePlaying("-2'", true);
                color = "#F7EC53";
                break;
            case (62):
                position.y = -411; position.x = -477;
                setNotePlaying("-2''", true);
                color = "#F7EC53";
                break;
            case (67):
                position.y = -348; position.x = -340;
                setNotePlaying("-3'", true);
                color = "#53F762";
                break;
            case (66):
                position.y = -411; position.x = -340;
                setNotePlaying("-3''", true);
                color = "#53F762";
                break;
            case (65):
                position.y = -474; position.x = -340;
                setNotePlaying("-3'''", true);
                color = "#53F762";
                break;
            case (77):
                position.y = -348; position.x = 75;
                setNotePlaying("-6'", true);
                color = "#9E53F7";
                break;
            // Drops the marker to y = -620 and hides the labels for any unmapped note.
            default:
                position.y = -620;
                setNotePlaying(string.Empty, false);
                break;
        }
        Color newCol = new Color();
        ColorUtility.TryParseHtmlString(color, out newCol);
        ColorBlock colorBlock = notePlaying.GetComponent<Button>().colors;
        colorBlock.normalColor = newCol;
        notePlaying.GetComponent<Button>().colors = colorBlock;
        circle.transform.position = position;
        // The second marker appears at (-475, -274) only for "3"; otherwise it goes to y = -620 at
        // the same x.
        if (doubleNote)
            circle2.transform.position = new Vector3(-475, -274, circle2.transform.position.z);
        else
            circle2.transform.position = new Vector3(-475, -620, circle2.transform.position.z);
    }

    /// <summary>
    /// Plain layout for the C key, using the same row scheme as drawNoteA with each MIDI number 3
    /// higher; arcade and tutorial scenes use drawNoteArcade.
    /// </summary>
    void drawNote(int note) 
    {
        if (isArcade || isTutorial)
        {
            drawNoteArcade(note);
            return;
        }

        bool doubleNote = false;
        string color = "#98AA39"; /*grey = nonexistent*/
        Vector3 position = circle.transform.position;
        switch (note)
        {
            case (60):
                position.y = -135; position.x = -614;
                setNotePlaying("1", true);
                color = "#F75353";
                break;
            case (64):
                position.y = -135; position.x = -475;
                setNotePlaying("2", true);
                color = "#F7EC53";
                break;
            case (67):
                position.y = -135; position.x = -339;
                setNotePlaying("3", true);
                color = "#53F762";
                doubleNote = true;
                break;
            case (72):
                position.y = -135; position.x = -203;
                setNotePlaying("4", true);
                color = "#53F7F2";
                break;
            case (76):
                position.y = -135; position.x = -64;
                setNotePlaying("5", true);
                color = "#5398F7";
                break;
            case (79):
                position.y = -135; position.x = 75;
                setNotePlaying("6", true);
                color = "#9E53F7";
                break;
            case (84):
                position.y = -135; position.x = 211;
                setNotePlaying("7", true);
                color = "#F753EC";
                break;
            case (88):
                position.y = -135; position.x = 347;
                setNotePlaying("8", true);
                color = "#F45291";
                break;
            case (91):
                position.y = -135; position.x = 474;
                setNotePlaying("9", true);
                color = "#98AA39";
                break;
            case (96):
                position.y = -135; position.x = 604;
                setNotePlaying("10", true);
                color = "#8539AA";
                break;
            case (62):
                position.y = -272; position.x = -615;
                setNotePlaying("-1", true);
                color = "#F75353";
                break;
            case (71):
                position.y = -272; position.x = -340;
                setNotePlaying("-3", true);
                color = "#53F762";
                break;
            case (74):
                position.y = -272; position.x = -201;
                setNotePlaying("-4", true);
                color = "#53F7F2";
                break;
            case (77):
                position.y = -272; position.x = -62;
                setNotePlaying("-5", true);
                color = "#5398F7";
                break;
            case (81):
                position.y = -272; position.x = 74;
                setNotePlaying("-6", true);
                color = "#9E53F7";
                break;
            case (83):
                position.y = -272; position.x = 210;
                setNotePlaying("-7", true);
                color = "#F753EC";
                break;
            case (86):
                position.y = -272; position.x = 349;
                setNotePlaying("-8", true);
                color = "#F45291";
                break;
            case (89):
                position.y = -272; position.x = 473;
                setNotePlaying("-9", true);
                color = "#98AA39";
                break;
            case (93):
                position.y = -272; position.x = 603;
                setNotePlaying("-10", true);
                color = "#8539AA";
                break;
            case (87):
                position.y = -65; position.x = 348;
                setNotePlaying("8'", true);
                color = "#F45291";
                break;
            case (90):
                position.y = -65; position.x = 477;
                setNotePlaying("9'", true);
                color = "#98AA39";
                break;
            case (95):
                position.y = -65; position.x = 603;
                setNotePlaying("10'", true);
                color = "#8539AA";
                break;
            case (94):
                position.y = 1; position.x = 603;
                setNotePlaying("10''", true);
                color = "#8539AA";
                break;
            case (73):
                position.y = -348; position.x = -202;
                setNotePlaying("-4'", true);
                color = "#53F7F2";
                break;
            case (61):
                position.y = -348; position.x = -614;
                setNotePlaying("-1'", true);
                color = "#F75353";
                break;
            case (66):
                position.y = -348; position.x = -474;
                setNotePlaying("-2'", true);
                color = "#F7EC53";
                break;
            case (65):
                position.y = -411; position.x = -477;
                setNotePlaying("-2''", true);
                color = "#F7EC53";
                break;
            case (70):
                position.y = -348; position.x = -340;
                setNotePlaying("-3'", true);
                color = "#53F762";
                break;
            case (69):
                position.y = -411; position.x = -340;
                setNotePlaying("-3''", true);
                color = "#53F762";
                break;
            case (68):
                position.y = -474; position.x = -340;
                setNotePlaying("-3'''", true);
                color = "#53F762";
                break;
            case (80):
                position.y = -348; position.x = 75;
                setNotePlaying("-6'", true);
                color = "#9E53F7";
                break;
            default:
                position.y = -620;
                setNotePlaying(string.Empty, false);
                break;
        }
        Color newCol = new Color();
        ColorUtility.TryParseHtmlString(color, out newCol);
        ColorBlock colorBlock = notePlaying.GetComponent<Button>().colors;
        colorBlock.normalColor = newCol;
        notePlaying.GetComponent<Button>().colors = colorBlock;
        circle.transform.position = position;
        if (doubleNote)
            circle2.transform.position = new Vector3(-475, -274, circle2.transform.position.z);
        else
            circle2.transform.position = new Vector3(-475, -620, circle2.transform.position.z);
    }

    /* Input detection methods */
    void setUpMic()
	{
		// Lowers the mixer's masterVolume to -80 dB, clears the clip, loops the source, unmutes it
		// and starts a fresh mic clip. PlayLastRec later raises the same parameter to 15 dB.
		audioMixer.SetFloat("masterVolume", -80.0f);
		GetComponent<AudioSource>().clip = null;
		GetComponent<AudioSource>().loop = true; 
		GetComponent<AudioSource>().mute = false; 
        StartMicrophone();
    }
    /// <summary>
    /// Reads the supported frequency range for selectedDevice, so it must run after selectedDevice
    /// is set.
    /// </summary>
    public void GetMicCaps()
    {
        Microphone.GetDeviceCaps(selectedDevice, out minFreq, out maxFreq);
        // Unity reports 0 for both values when any rate is supported; 44100 is then used as the
        // recording rate.
        if (minFreq + maxFreq == 0)
            maxFreq = 44100;
    }
    /// <summary>
    /// Starts a looping 10 s mic clip at maxFreq on the AudioSource and plays it once the device
    /// has begun writing.
    /// </summary>
    public void StartMicrophone()
    {
        GetComponent<AudioSource>().clip = Microphone.Start(selectedDevice, true, 10, maxFreq);
        while (!(Microphone.GetPosition(selectedDevice) > 0)) { } // Wait until the recording has started.
        GetComponent<AudioSource>().Play();
    }
    /// <summary>
    /// Toggles recording. A second call keeps the clip and stops. A first call clears the captured
    /// notes, restarts the mic with a 31 s loop and starts the 30 s countdown.
    /// </summary>
    public void StartRecording()
    {
        if (isRecording)
        {
            SaveLastRec();
            StopRecording();
        }
        else
        {
            // Any playback is ended first; StopPlaying restarts the listening loop, which the next
            // lines replace.
            StopPlaying();
            recordedNotes = string.Empty;
            nextNote = true;
            lastNote = string.Empty;
            btnRecord.GetComponent<Image>().sprite = spriteStop;

            // The 10 s listening clip is ended before the recording clip starts on the same
            // device.
            GetComponent<AudioSource>().Stop();
            Microphone.End(selectedDevice);
            // The clip is one second longer than the 30 s timer, so the countdown ends before the
            // looping buffer wraps over its start.
            GetComponent<AudioSource>().clip = Microphone.Start(selectedDevice, true, 31, maxFreq);
            while (!(Microphone.GetPosition(selectedDevice) > 0)) { } // Wait until the recording has started.
            GetComponent<AudioSource>().Play();
            recordTimer = 30.0f;
            isRecording = true;
        }
    }
    /// <summary>
    /// Toggles playback. Starting it keeps any clip being recorded, shuts the mic, raises the mixer
    /// volume, stops listening and plays lastRecord once.
    /// </summary>
    public void PlayLastRec()
    {
        if (isPlaying)
        {
            StopPlaying();
        }
        else
        {
            if (isRecording)
                SaveLastRec();
            // Called even when not recording; it resets the record button and bar and restarts the
            // mic, which the following StopMicrophone ends again.
            StopRecording();
            btnPlay.GetComponent<Image>().sprite = spriteStop;
            StopMicrophone();
            audioMixer.SetFloat("masterVolume", 15.0f);
            recordTimer = 30.0f;
            isPlaying = true;
            // With listening false, Update runs only the playback countdown, and no pitch
            // detection happens during playback.
            listening = false;
            GetComponent<AudioSource>().PlayOneShot(lastRecord);
        }
    }
    /// <summary>
    /// Resets the play button and bar, stops the source and returns to listening on a fresh mic
    /// loop.
    /// </summary>
    void StopPlaying()
    {
        recordScrollBar.size = 0.0f;
        btnPlay.GetComponent<Image>().sprite = spritePlay;
        GetComponent<AudioSource>().Stop();
        isPlaying = false;
        listening = true;
        setUpMic();
    }
    /// <summary>
    /// Holds a reference to whichever clip the source has now, so it must be called before setUpMic
    /// assigns a new one.
    /// </summary>
    public void SaveLastRec()
    {
        lastRecord = GetComponent<AudioSource>().clip;
    }

    /// <summary>
    /// Stops the source and ends capture on selectedDevice; setUpMic is the counterpart that starts
    /// it again.
    /// </summary>
    public void StopMicrophone()
    {
        GetComponent<AudioSource>().Stop();
        Microphone.End(selectedDevice);
    }

    /* Note detection algorithms */
    int repetitions(int element)
    {
        // Counts how many of the first cumulativeDetections slots hold the same value as slot
        // element, including that slot itself.
        int reps = 0;
        int elem = detectionsMade[element];

        for (int i = 0; i < cumulativeDetections; i++)
        {
            if (detectionsMade[i] == elem)
                reps++;
        }

        return reps;
    }

    /// <summary>
    /// Returns the most frequent value in the used slots of detectionsMade; if every slot is 0, it
    /// returns 0.
    /// </summary>
    public int findMode()
    {
        // Clamped here because findMode runs before each ring-buffer write in Update, which keeps
        // every index within the 50-slot array.
        cumulativeDetections = cumulativeDetections >= maxDetectionsAllowed ? maxDetectionsAllowed : cumulativeDetections;

        int mode = 0;
        int maxReps = 0;

        for (int i = 0; i < cumulativeDetections; i++)
        {
            int reps = repetitions(i);
            // Strictly greater, so ties go to the earliest slot: [72,74,72,74,0] gives 72.
            // [72,72,74,72,0] also gives 72, with 3 repeats.
            if (reps > maxReps)
            {
                maxReps = reps;
                mode = detectionsMade[i];
            }
        }
        return mode;
    }

    /// <summary>
    /// Toggles listening. Turning it off ends the mic; turning it on starts a fresh loop through
    /// setUpMic.
    /// </summary>
    public void micPressed()
	{
		if(listening)
		{
			listening = false;
			StopMicrophone();
			micButton.GetComponent<Image>().sprite = micOff;
		}
		else
		{
			setUpMic();
			listening = true;
			micButton.GetComponent<Image>().sprite = micOn;
		}
	}

    /// <summary>
    /// Writes the captured note labels to the log, with the trailing space trimmed.
    /// </summary>
    public void saveTabs()
    {
        Debug.Log(recordedNotes.Trim());
    }
}
