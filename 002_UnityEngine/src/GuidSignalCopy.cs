/*
 * Each frame this copies local transform values from the target set onto the orginal set. It
 * covers the root's local rotation and position, the arrow image's rotation, scale and anchored
 * position, the direct arrow's scale, rotation and position, and the text. Because only local
 * values are copied, each copy lines up with its source only relative to its own parent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuidSignalCopy : MonoBehaviour
{
    public Transform target;
    public RectTransform targetArrowImage;
    public Transform targetDirectArrow;
    public TextMeshProUGUI targetText;

    public Transform orginal;
    public RectTransform orginalArrowImage;
    public Transform orginalDirectArrow;
    public TextMeshProUGUI orginalText;


    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        orginal.localRotation = target.localRotation;
        orginal.localPosition = target.localPosition;

        orginalArrowImage.localRotation = targetArrowImage.localRotation;
        orginalArrowImage.localScale = targetArrowImage.localScale;
        orginalArrowImage.anchoredPosition = targetArrowImage.anchoredPosition;

        

        orginalDirectArrow.localScale = targetDirectArrow.localScale;
        orginalDirectArrow.localRotation = targetDirectArrow.localRotation;
        orginalDirectArrow.localPosition = targetDirectArrow.localPosition;

        orginalText.text = targetText.text;
    }
}
