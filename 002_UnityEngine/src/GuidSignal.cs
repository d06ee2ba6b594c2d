/*
 * Each frame this positions a marker one unit above currentPoint, turned to face the player
 * horizontally, and places directArrow one unit below the player. That arrow is pushed one unit
 * toward the marker when they are more than one unit apart, and it aims at the marker. A UI arrow
 * is then set to a left turn, a right turn or straight ahead from the angle at currentPoint
 * between nextPoint and the player. distance is written to distanceText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuidSignal : MonoBehaviour
{
    public GameObject directArrow;
    public Transform player;
    public Vector3 currentPoint;
    public Vector3 nextPoint;
    public RectTransform arrowImage;

    public TextMeshProUGUI distanceText;
    public float distance;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {


        this.transform.position = currentPoint + Vector3.up * 1;
        this.transform.LookAt(new Vector3(player.position.x, this.transform.position.y, player.position.z));


        Vector2 playerSignalDirection = new Vector2(this.transform.position.x, this.transform.position.z) - new Vector2(player.position.x, player.position.z);
        

        // The right side is 1 for any non-zero vector (0 for a zero vector), so this tests whether
        // the horizontal gap exceeds one unit. For a gap of (3,4) the length is 5, and the arrow
        // sits at the player plus (0.6, -1, 0.8).
        if (Vector2.Distance(Vector2.zero, playerSignalDirection) > Vector2.Distance(Vector2.zero, playerSignalDirection.normalized * 1))
        {
            directArrow.transform.position = player.position + new Vector3(playerSignalDirection.normalized.x, -1, playerSignalDirection.normalized.y);
        }
        else
        {
            directArrow.transform.position = player.position - Vector3.up * 1;
        }



        directArrow.transform.LookAt(new Vector3(this.transform.position.x, directArrow.transform.position.y, this.transform.position.z));

        Vector3 playerCurrentPointDirection = (currentPoint - player.position);
        Vector3 playerNextPointDirection = (nextPoint - player.position);
        Vector3 currentPointPlayerDirection = player.position - currentPoint;
        Vector3 currentPointNextPointDirection = nextPoint - currentPoint;

        // The sign of y tells on which side of the player-to-currentPoint line nextPoint lies when
        // seen from above.
        Vector3 leftRight = Vector3.Cross(playerCurrentPointDirection, playerNextPointDirection);
        // The range is 0 to 180 degrees. A player standing directly behind currentPoint relative
        // to nextPoint gives 180, which shows the straight arrow.
        float pathChange = Vector3.Angle(currentPointNextPointDirection, currentPointPlayerDirection);

        // Only angles from 45 to 135 show a turn. If leftRight.y is exactly 0, the arrow keeps
        // last frame's layout.
        if (pathChange >= 45 && pathChange <= 135)
        {
            if (leftRight.y > 0)
            {
                arrowImage.anchoredPosition = new Vector2(-75, 0);
                arrowImage.localScale = new Vector3(-1, 1, 1);
                arrowImage.localRotation = Quaternion.identity;
            }
            else if (leftRight.y < 0)
            {
                arrowImage.anchoredPosition = new Vector2(75, 0);
                arrowImage.localScale = new Vector3(1, 1, 1);
                arrowImage.localRotation = Quaternion.identity;
            }
        }
        else
        {
            // The straight layout is centred below, with the image rotated -90 degrees about z.
            arrowImage.anchoredPosition = new Vector2(0, -75);
            arrowImage.localScale = new Vector3(1, 1, 1);
            arrowImage.localRotation = Quaternion.Euler(0, 0, -90);
        }

        // The cast truncates, so 12.9 shows as "12".
        distanceText.text = ((int)distance).ToString();
    }
}
