/*
 * Drives the air travel scene: Awake stops any background music and plays the travel sound, Start
 * fills the origin and destination labels from SceneManager, and FinishedAnimation tells
 * SceneManager the trip is over.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Objects;

public class AirTravel : MonoBehaviour {
    [SerializeField] gtUIText destinationText;
    [SerializeField] gtUIText originText;
    
	public void Awake() {
        AudioManager audio = GameManager.Instance.GetGtComponent<AudioManager>();
        audio.StopBGM();                  // in case of switching between Daytona and MIE
        audio.PlaySoundById("airport_travel", false);
    }
	
	// Use this for initialization
	void Start () {
        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if(sceneManager != null) {
            destinationText.text = sceneManager.AirTravelDestination;
            originText.text = sceneManager.AirTravelOrigin;
        }
	}
	
    public void FinishedAnimation() {
        GameManager.Instance.GetGtComponent<SceneManager>().FinishedAirTravel();
    }
}
