/*
 * Button handlers that write MapID and PoiID into GlobalValues and then load a scene by its build
 * index. EnterThreeScene leaves whatever IDs are already set.
 */
using UnityEngine;

public class MainController : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	
	}
	
	void Start () {
	
	}

    void Update()
    {

    }

    public void EnterOneScene()
    {
        GlobalValues.MapID = 67;
        GlobalValues.PoiID = 16;
        Application.LoadLevel(1);
    }

    public void EnterTwoScene()
    {
        GlobalValues.MapID = 67;
        GlobalValues.PoiID = 16;
        Application.LoadLevel(2);
    }

    public void EnterThreeScene()
    {
        Application.LoadLevel(3);
    }

    public void EnterForthScene()
    {
        GlobalValues.MapID = 88;
        GlobalValues.PoiID = 41;
        // This loads the same level as EnterOneScene and differs only in the IDs 88 and 41.
        Application.LoadLevel(1);
    }

}
