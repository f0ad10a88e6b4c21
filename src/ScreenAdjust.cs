using UnityEngine;

public class ScreenAdjust : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Camera.main.aspect = 1.8333334f;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
