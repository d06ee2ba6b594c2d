/*
 * Turns a clickable red-packet image into a coupon prompt. Init wires the packet's own button and
 * the back button of a sibling panel. Create shows the packet with a randomly discounted text, and
 * a click hides the packet and opens that panel a quarter second later. Init must run before
 * Create, a click or destruction, since all of these use the references it fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RedPacket : MonoBehaviour
{
    private RectTransform m_RedPacketPanel;
    private Text m_DescText;
    private Image img;
    private Button btn;
    private Button m_BtnBack;

    private RectTransform rect;

    private void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {

    }
    
    /// <summary>
    /// Looks up the panel as a child of this object's parent, so the packet and "RedPackagePanel"
    /// must be siblings, with "DescText" and "BtnBack" directly under the panel.
    /// </summary>
    public void Init()
    {
        btn = GetComponent<Button>();
        rect = GetComponent<RectTransform>();
        img = GetComponent<Image>();
        m_RedPacketPanel = transform.parent.Find("RedPackagePanel").GetComponent<RectTransform>();
        m_DescText = m_RedPacketPanel.Find("DescText").GetComponent<Text>();
        m_BtnBack = m_RedPacketPanel.Find("BtnBack").GetComponent<Button>();

        btn.onClick.AddListener(OnRedPackageClick);
        m_BtnBack.onClick.AddListener(ReceiveRedPacket);
    }

    /// <summary>
    /// Relies on Init having filled btn and m_BtnBack.
    /// </summary>
    private void OnDestroy()
    {
        btn.onClick.RemoveListener(OnRedPackageClick);
        m_BtnBack.onClick.RemoveListener(ReceiveRedPacket);
    }

    public void Create(string shopname)
    {
        img.enabled = true;
        btn.enabled = true;

        // The integer overload of Random.Range excludes its upper bound, so off is 4 to 9; for a
        // shop "A" and off 7 the text starts with "A7", followed by the fixed suffix.
        int off = UnityEngine.Random.Range(4, 10);
        m_DescText.text = shopname + off.ToString() + "折优惠券";
    }

    private void OnEnable()
    {

    }

    /// <summary>
    /// Deactivating the packet, as UIStore.HideRedPackage does, runs the same handler the back
    /// button is wired to.
    /// </summary>
    private void OnDisable()
    {
        ReceiveRedPacket();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnRedPackageClick()
    {
        // Disabling the Image and Button hides the packet and blocks repeat clicks while the
        // GameObject stays active, so OnDisable does not fire here.
        img.enabled = false;
        btn.enabled = false;

        StartCoroutine(ShowRedPackagePanel());
    }

    IEnumerator ShowRedPackagePanel()
    {
        yield return new WaitForSeconds(0.25f);
        m_RedPacketPanel.gameObject.SetActive(true);
    }


    public void ReceiveRedPacket()
    {
    }

    IEnumerator Hide()
    {
        yield return new WaitForSeconds(1);
    }
}
