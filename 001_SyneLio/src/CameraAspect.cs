/*
 * Every frame, sizes the object named BackgroundPlane and this object's orthographic camera to the
 * screen at 100 pixels per unit. In landscape a 1920×1080 screen gives a 19.2×10.8 plane and an
 * orthographicSize of 5.4. In portrait the plane's axes swap and the size comes from the width.
 */
using UnityEngine;

public class CameraAspect : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

        // 当前窗口的宽高比
       
          if (Screen.height <= Screen.width)
        {

            //Unity默认模式垂直并竖屏显示
            float windowHeight = Screen.height;
            float windowWidth = Screen.width;

            //设置背景
            GameObject.Find("BackgroundPlane").transform.localScale = new Vector3(windowWidth / 100f, windowHeight / 100f);


            gameObject.GetComponent<Camera>().orthographicSize = (windowHeight / 200f);
        }
        else
        {
            //垂直横屏显示
            float windowHeight = Screen.height;
            float windowWidth = Screen.width;

         
            //设置背景
            GameObject.Find("BackgroundPlane").transform.localScale = new Vector3((windowHeight) / 100f, (windowWidth) / 100f);


            gameObject.GetComponent<Camera>().orthographicSize = (windowWidth / 200f);
        }
    }


}
