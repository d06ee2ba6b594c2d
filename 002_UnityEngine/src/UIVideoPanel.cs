/*
 * Plays a video from a URL inside a panel, where clicking the panel's own Button switches between
 * stop and play and btnExit hides the panel. SetVideoURL sets the URL, starts playback and marks
 * it as playing, so the next click stops it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UIVideoPanel : MonoBehaviour
{
    public Button btnExit;
    [SerializeField]
    private VideoPlayer m_videoPlayer;
    [SerializeField]
    private RawImage m_videoRawImage;
    [SerializeField]
    private RenderTexture m_videoRenderTexture;
    private Button m_btnVideo;
    [SerializeField]
    private Image m_stopImg;
    /// <summary>
    /// Local flag, not read from the player; SetVideoURL sets it with its Play.
    /// </summary>
    private bool m_isPlaying = false;
    private void Awake()
    {
        // This is the Button on the same GameObject; Start adds its listener after Awake has
        // assigned it.
        m_btnVideo = GetComponent<Button>();
    }
    void Start()
    {
        btnExit.onClick.AddListener(OnBtnExitClick);
        m_btnVideo.onClick.AddListener(OnBtnVideoClick);
    }

    private void OnDestroy()
    {
        btnExit.onClick.RemoveListener(OnBtnExitClick);
        m_btnVideo.onClick.RemoveListener(OnBtnVideoClick);
    }

    private void OnBtnVideoClick()
    {
        if (m_isPlaying)
        {
            // VideoPlayer.Stop resets playback time, so the next click plays from the start.
            m_videoPlayer.Stop();

            m_stopImg.gameObject.SetActive(true);
        }
        else
        {
            m_videoPlayer.Play();
            m_stopImg.gameObject.SetActive(false);
        }
        m_isPlaying = !m_isPlaying;
    }

    void Update()
    {

    }

    public void SetVideoURL(string value)
    {
        m_videoPlayer.url = value;
        m_videoPlayer.Play();
        m_isPlaying = true;
    }

    void OnBtnExitClick()
    {
        // Deactivating leaves m_isPlaying as it is.
        gameObject.SetActive(false);
    }
}
