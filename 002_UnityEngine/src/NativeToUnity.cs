/*
 * Receives a string in UnityMethody and writes it to the Unity log; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;



public class NativeToUnity : MonoBehaviour
{

    private void Start()
    {

    }
    private void Update()
    {

    }

    public void UnityMethody(string str)
    {
        Debug.Log(str);


    }


}
