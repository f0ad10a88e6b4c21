/*
 * Keeps hit and miss counts and mirrors each change into its Text label; InitGame resets both to
 * zero, and playedNotes returns their sum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Manager : MonoBehaviour {
    public int intMisses;
    public int intHits;
    
    public Text textHitScore;
    public Text textMissScore;
   
	public void InitGame()
    {
        textHitScore.text = "0";
        textMissScore.text = "0";
        intMisses = 0;
        intHits = 0;
    }

    public void addHit()
    {
        intHits++;
        textHitScore.text = intHits.ToString();
    }

    public void addMiss()
    {
        intMisses++;
        textMissScore.text = intMisses.ToString();
    }

    public int playedNotes()
    {
        return intMisses + intHits;
    }
}
