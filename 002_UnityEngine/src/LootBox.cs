/*
 * Defines a box of weighted loot that opens when tapped or when it collides with the player-tagged
 * object. Open rolls each entry once, empties the contents and passes the dropped objects to
 * OnBoxOpen subscribers. Both Open and Close ignore repeat calls through isOpen.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Loot
{
    public GameObject loot;
    [Range(0.0f, 1.0f)]
    public float dropChance;
}

public class LootBox : MonoBehaviour
{
    public string playerTag = "Player";
    public KeyCode keyCode  = KeyCode.Space;

    public OpeningMethods openingMethod;
    public bool bouncingBox = true;
    public bool closeOnExit;
    public List<Loot> boxContents = new List<Loot>();

    private bool isPlayerAround;
    public bool isOpen { get; set; }
    private Animator animator;

    public event System.Action<GameObject[]> OnBoxOpen;

    void Start()
    {
        animator = GetComponent<Animator>();
        BounceBox(bouncingBox);
    }

    void Update()
    {
    }

    public void BounceBox(bool bounceIt)
    {
        if (animator)
        {
            animator.SetBool("bounce", bounceIt);
        }
    }
    public void Open()
    {
        if (isOpen)
        {
            return;
        }
        isOpen = true;
        if (animator)
        {
            animator.Play("Open");
        }
        List<GameObject> boxLoot = new List<GameObject>();
        foreach (Loot l in boxContents)
        {
            // An entry drops when its chance is at least a fresh roll in [0,1]; for example, a
            // chance of 0.3 with a roll of 0.25 drops, while a roll of 0.4 does not.
            float boxOpening = UnityEngine.Random.Range(0f, 1f);
            if (l.dropChance >= boxOpening)
            {
                boxLoot.Add(l.loot);
            }
        }
        // Because the list is cleared, a box reopened after Close gives an empty array.
        boxContents.Clear();
        OnBoxOpen?.Invoke(boxLoot.ToArray());
    }

    public void Close()
    {
        if (!isOpen)
        {
            return;
        }
        isOpen = false;
        if(animator)
        {
            animator.Play("Close");
        }
    }

    void OnMouseDown()
    {
        if(openingMethod != OpeningMethods.OpenOnTouch)
        {
            return;
        }
        Open();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Tap-opened boxes ignore collisions. Key-press boxes only record that the player is near,
        // and contact boxes open at once.
        if (openingMethod == OpeningMethods.OpenOnTouch) return;
        if(collision.gameObject.tag == playerTag)
        {
            if(openingMethod == OpeningMethods.OpenOnKeyPress)
            {
                isPlayerAround = true;
            }
            else
            {
                Open();
            }
        }

    }

    void OnCollisionExit(Collision collision)
    {
        // Any object leaving, not only the player, clears the nearby flag and may close the box.
        isPlayerAround = false;
        if(closeOnExit)
        {
            Close();
        }
    }
}

/// <summary>
/// How a LootBox opens: tapped, by key press while the player is near, or on contact.
/// </summary>
public enum OpeningMethods
{
    OpenOnTouch,
    OpenOnKeyPress,
    OpenOnContact
}
