using UnityEngine;

public class Card : MonoBehaviour {

    public enum Suits { Clubs, Diamonds, Hearts, Spades }

    // nominal 0 is the Ace, 12 the King.
    public int nominal;
    public Suits suit;
    public int column;
    public int row;
    public int sorting_layer;
    public bool reserved;
    public bool decked;
    public bool removed;
    // Set while the card is dragged: it is drawn in front and stays where the pointer puts it.
    public bool pan;

    [HideInInspector]
    public Transform tr;

    // The back shows while the card lies face down; the rank and suit make its face.
    public SpriteRenderer back;
    public SpriteRenderer nominal_img;
    public SpriteRenderer suit_img;

    private float hint_time;

    private void Awake()
    {
        tr = transform;
    }

    public void SetParameters(int nominal, Suits suit, bool open, int layer)
    {
        this.nominal = nominal;
        this.suit = suit;
        sorting_layer = layer;
        nominal_img.sprite = GameManager.Instance.nominal_sprites_set[nominal];
        suit_img.sprite = GameManager.Instance.suits_sprites_set[(int)suit];
        ShowCard(open);
    }

    public void ShowCard(bool open)
    {
        back.enabled = !open;
        nominal_img.enabled = open;
        suit_img.enabled = open;
    }

    public void RemoveCard()
    {
        removed = true;
    }

    /// <summary>
    /// Lanes are 8 units wide from x = -24, as DropColumn reads them. The top row (y = 32, above
    /// the drop line at 24.2) holds the foundations and, right of them, the stock; the reserve
    /// piles lie below it, and the columns step down by 2 from y = 12. A later row is drawn in
    /// front (smaller z), a dragged card in front of all.
    /// </summary>
    public void Resort()
    {
        float x = -24 + 8 * column;
        float y = 12 - 2 * row;
        if (removed) y = 32;
        else if (decked)
        {
            x = 24;
            y = 32;
        }
        else if (reserved) y = 20;
        float z = -0.01f * row;
        if (pan) tr.position = new Vector3(tr.position.x, tr.position.y, z - 5);
        else tr.position = new Vector3(x, y, z);
    }

    /// <summary>
    /// Tints the card for about a second.
    /// </summary>
    public void ShowHint()
    {
        hint_time = 1f;
        nominal_img.color = Color.yellow;
        suit_img.color = Color.yellow;
    }

    private void Update()
    {
        if (hint_time <= 0) return;
        hint_time -= Time.deltaTime;
        if (hint_time <= 0)
        {
            nominal_img.color = Color.white;
            suit_img.color = Color.white;
        }
    }

    private void OnMouseDown()
    {
        if (decked) GameManager.Instance.AddReservedRow();
        else if (!removed) GameManager.Instance.MoveColumn(this);
    }

    private void OnMouseUp()
    {
        // MoveColumn sets pan only on the cards of a drag it accepted.
        if (pan) GameManager.Instance.DropColumn();
    }
}
