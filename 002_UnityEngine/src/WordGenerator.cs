/*
 * Keeps placing the strings in str one after another as Text objects at x 1500 with a random
 * height, font size and colour, pausing 0.2 to 0.5 s between words. The coroutine starts in
 * OnEnable and stops in OnDisable. Once as many words exist as str holds, the oldest word is
 * reused instead of cloning m_WordPrefab. m_WordPrefab is the first Text found in Awake, and
 * cloning copies its state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WordGenerator : MonoBehaviour
{
    public Text m_WordPrefab;

    public string[] str;
    List<Text> wordPool = new List<Text>();
    Coroutine m_CreatWordRoutine;

    void Awake()
    {
        // GetComponentInChildren also checks this object, and it replaces any value set in the
        // inspector.
        m_WordPrefab = this.transform.GetComponentInChildren<Text>();
    }
    void Start()
    {
        



    }

    private void OnEnable()
    {
        // Each enable starts again from the first string.
        m_CreatWordRoutine = StartCoroutine(CreatWord());
    }
    /// <summary>
    /// Hides every child, template included; the words stay in wordPool for the next time.
    /// </summary>
    private void OnDisable()
    {
        if (m_CreatWordRoutine != null)
        {
            StopCoroutine(m_CreatWordRoutine);
            m_CreatWordRoutine = null;
        }
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }


    IEnumerator CreatWord()
    {
        // Runs until disabled; with an empty str it waits a frame each round.
        while (true)
        {
            for (int i = 0; i < str.Length; i++)
            {
                Text txt;
                // Once a round's worth of words is made, the oldest is reused, so no more are made
                // than str holds.
                if (wordPool.Count >= str.Length)
                {
                    txt = wordPool[0];
                    wordPool.RemoveAt(0);
                }
                else
                {
                    txt = Instantiate(m_WordPrefab, transform);
                }

                txt.text = str[i];


                // ran is 0 to 19: 0 to 16 give white (17 in 20), and 17, 18 and 19 give red, green
                // and yellow, one in 20 each.
                int ran = Random.Range(0, 20);
                //color
                if (ran <= 16)
                {
                    txt.color = Color.white;
                }
                else if (ran == 17)
                {
                    txt.color = Color.red;
                }
                else if (ran == 18)
                {
                    txt.color = Color.green;
                }
                else if (ran == 19)
                {
                    txt.color = Color.yellow;
                }

                // The integer Range excludes its maximum, so sizes run from 15 to 49.
                txt.fontSize = Random.Range(15, 50);
                RectTransform startRtf = txt.GetComponent<RectTransform>();
                //position
                int r = Random.Range(-30, 31);
                // r is -30 to 30, so y runs from 730 at r = -30 down to 370 at r = 30 in steps of
                // 6.
                startRtf.anchoredPosition = new Vector2(1500, -r * 6 + 550);

                // Width is characters times font size; for example, 4 characters at size 20 give
                // 80.
                startRtf.sizeDelta = new Vector2(str[i].Length * txt.fontSize, startRtf.sizeDelta.y);

                txt.gameObject.SetActive(true);
                // Appending keeps wordPool ordered oldest first, so index 0 is the next word
                // reused.
                wordPool.Add(txt);

                float time = Random.Range(0.2f, 0.5f);
                yield return new WaitForSeconds(time);
            }
            yield return null;

        }



    }

    void Update()
    {

    }
}
