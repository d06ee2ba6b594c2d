/*
 * Makes a puzzle piece draggable: a drag raises it above the others and follows the pointer, and
 * on release it hands the piece to PuzzleGameMgr, which chooses a target through MoveTo. Update
 * then eases the piece there and restores sorting order 4.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 拼图小游戏选项脚本
/// </summary>
public class PuzzleItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// The slot this piece currently occupies; PuzzleGameMgr swaps it with the partner piece's
    /// slot.
    /// </summary>
    public int itemIndex;
    public int spriteIndex;
    public RectTransform rect;
    public Canvas canvas;

    private Image m_Image;
    public Vector2 OrginalPos;
    private Vector2 m_targetPos;
    private bool move = false;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        canvas = GetComponent<Canvas>();
        m_Image = GetComponent<Image>();
    }

    void Start()
    {
    }

    void Update()
    {
        if (move)
        {
            // At 60 fps the factor is about 0.42, so the piece closes about 42 percent of the gap
            // per frame and snaps once within 0.1 units.
            rect.anchoredPosition = Vector2.Lerp(rect.anchoredPosition, m_targetPos, Time.deltaTime * 25);
            if (Vector2.Distance(rect.anchoredPosition, m_targetPos) <= 0.1f)
            {
                move = false;
                canvas.sortingOrder = 4;
                rect.anchoredPosition = m_targetPos;
            }
        }
    }

    public void Init(int value1, Sprite sprite, int value2)
    {
        itemIndex = value1;
        m_Image.sprite = sprite;
        spriteIndex = value2;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        canvas.sortingOrder = 10;
        OrginalPos = rect.anchoredPosition;
    }
    public void OnDrag(PointerEventData eventData)
    {
        // Pointer position relative to the screen centre; this equals anchoredPosition only for a
        // centre-anchored rect under an unscaled, screen-sized canvas.
        rect.anchoredPosition = Input.mousePosition - new Vector3(Screen.width, Screen.height) * 0.5f;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        PuzzleGameMgr.Instance.ChangeItemPos(this);
    }
    public void MoveTo(Vector2 pos)
    {
        m_targetPos = pos;
        move = true;
    }
}
