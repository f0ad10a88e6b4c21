/*
 * Counts notes that reach this trigger without the "hit" tag and shows the count in the missed
 * text; every colliding object is destroyed either way.
 */
using UnityEngine;
using UnityEngine.UI;

public class DestroyerScript : MonoBehaviour
{
    public GameObject missed;
    public int intMissed;
    // Use this for initialization
    void Start()
    {
        intMissed = 0;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Lets other code add a miss and refresh the display.
    /// </summary>
    public void SetMissed()
    {
        intMissed++;
        missed.GetComponent<Text>().text = intMissed.ToString();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag != "hit")
        {           
            intMissed++;
            missed.GetComponent<Text>().text = intMissed.ToString();
        }   
              
        // Runs for hits too, so nothing that reaches this trigger remains in the scene.
        Destroy(collision.gameObject);
        Debug.Log("collision");
    }
}
