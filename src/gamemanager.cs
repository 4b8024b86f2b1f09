/*
 * Runs a solitaire game from the same object as the camera. It deals 52 card objects from a seeded
 * shuffle into seven tableau columns, seven reserve piles, a face-down stock and one base card
 * whose rank starts all four foundations. MoveColumn starts a drag, Update moves the picked cards
 * with the pointer, and DropColumn checks the drop position against tableau and foundation rules
 * before moving cards between the shared lists. Each move, and each row that AddReservedRow deals
 * from the stock, pushes one entry onto five parallel stacks, and StepBack pops them together to
 * undo it. After each change AwailableSteps recounts legal moves into the hint buffers that
 * ShowHint cycles through. The class also adapts the layout to the screen aspect, tracks menu
 * state and shows or hides ads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Prefab cloned by GenerateGame, once per card, 52 times per deal.
    /// </summary>
    public Card card_pref;
    /// <summary>
    /// Seed for the shuffle in MixCards; RestartLevel keeps it to replay a deal and NewLevel
    /// replaces it.
    /// </summary>
    public int level_seed;
    public GUI gui;

    /// <summary>
    /// Main menu, a running game, the in-game menu with the cards hidden, and the win screen;
    /// ChangeState applies the side effects of each.
    /// </summary>
    public enum GameState { MainMenu, Game, ShowMenu, Win }

    /// <summary>
    /// Camera on this same GameObject, fetched in Start; it converts the pointer to world space
    /// while dragging and ResolutionChange resizes it.
    /// </summary>
    [HideInInspector]
    public Camera cam;

    /// <summary>
    /// Parent of every card object in the current deal, so destroying it removes the whole deal at
    /// once.
    /// </summary>
    private GameObject cards_container;

    /// <summary>
    /// Counts successful drops onto a column or foundation; GenerateGame resets it to zero.
    /// </summary>
    [HideInInspector]
    public int move_steps;

    /// <summary>
    /// Card dealt face up to the first foundation; its rank is the starting rank of all four
    /// foundations and sets which rank may open an empty column.
    /// </summary>
    private Card base_card;

    public event System.Action ShowAdvertisingEvent;

    /// <summary>
    /// Aspect ratio the current layout was built for; Update compares it each frame to detect a
    /// resize or rotation.
    /// </summary>
    private float aspect_ratio;

    /// <summary>
    /// GenerateGame sets this to Game directly, without ChangeState's side effects.
    /// </summary>
    [HideInInspector]
    public GameState state;
    public Sprite[] nominal_sprites_set;
    public Sprite[] suits_sprites_set;

    /// <summary>
    /// Returns the instance stored by the most recent Awake.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            return Singleton;
        }
    }

    private static GameManager Singleton = null;

    /// <summary>
    /// All 52 cards of the deal in shuffled order; nothing removes a card from this list during a
    /// deal, so loops over it visit every card wherever it lies.
    /// </summary>
    private List<Card> cards_deck = new List<Card>();
    /// <summary>
    /// Stock of cards still face down after dealing; cards are taken from its end.
    /// </summary>
    private List<Card> tmp_deck = new List<Card>();
    /// <summary>
    /// Seven reserve piles, one per column position; AwailableSteps treats only the last card of a
    /// pile as playable.
    /// </summary>
    private List<Card>[] reserved_deck = new List<Card>[7] { new List<Card>(), new List<Card>(), new List<Card>(), new List<Card>(), new List<Card>(), new List<Card>(), new List<Card>() };
    /// <summary>
    /// The seven tableau columns; each move keeps a card's row equal to its index in its column
    /// list.
    /// </summary>
    private List<Card> column1 = new List<Card>();
    private List<Card> column2 = new List<Card>();
    private List<Card> column3 = new List<Card>();
    private List<Card> column4 = new List<Card>();
    private List<Card> column5 = new List<Card>();
    private List<Card> column6 = new List<Card>();
    private List<Card> column7 = new List<Card>();
    /// <summary>
    /// GenerateGame fills this from column1 to column7, so columns[i] matches a card's column field
    /// i.
    /// </summary>
    private List<List<Card>> columns = new List<List<Card>>();
    /// <summary>
    /// Four foundations built up by suit from the base rank; rm_deck1 receives the base card at
    /// deal.
    /// </summary>
    private List<Card> rm_deck1 = new List<Card>();
    private List<Card> rm_deck2 = new List<Card>();
    private List<Card> rm_deck3 = new List<Card>();
    private List<Card> rm_deck4 = new List<Card>();

    /// <summary>
    /// Drag state: the grabbed card, its transform (read for the drop position), and whether Update
    /// should move the dragged cards with the pointer.
    /// </summary>
    private Card temp_card;
    private Transform temp_card_tr;
    private bool move;

    /// <summary>
    /// Number of entries the last AwailableSteps call wrote to hint1 and hint2.
    /// </summary>
    private int awailable_steps;
    /// <summary>
    /// Index of the next hint ShowHint displays.
    /// </summary>
    private int hint_nmbr;

    /// <summary>
    /// Sound on/off flag toggled by SwitchSound.
    /// </summary>
    [HideInInspector]
    public bool snd = true;

    /// <summary>
    /// Layout that ResolutionChange picks from the aspect ratio.
    /// </summary>
    [HideInInspector]
    public OrientationState ornt;
    public enum OrientationState { Horizontal, Vertical }

    private void Awake()
    {
        // The last GameManager to wake becomes the Instance; DontDestroyOnLoad keeps it through
        // scene loads.
        Singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start ()
    {
        // cam must be set before ResolutionChange, which writes its size and position.
        cam = GetComponent<Camera>();
        ResolutionChange();
        // Loads a banner ad that stays hidden until a later state change shows it.
        RequestBanner();
    }

    /// <summary>
    /// Cards being dragged, top card first; MoveColumn fills it, Update moves it and DropColumn
    /// places it.
    /// </summary>
    private List<Card> temp_list = new List<Card>();
    /// <summary>
    /// Undo history as five parallel stacks. Every move and every dealt row pushes exactly one
    /// entry onto each stack, so StepBack can pop all five together; the order of pushes among the
    /// stacks does not matter. card_steps holds the moved card (null for a dealt row) and
    /// column_steps its column or reserve pile before the move. undecked_steps records whether it
    /// came from a reserve pile, remove_steps whether it went to a foundation, and addcards_steps
    /// whether the entry is a dealt row.
    /// </summary>
    private Stack<Card> card_steps = new Stack<Card>();
    private Stack<int> column_steps = new Stack<int>();
    private Stack<bool> undecked_steps = new Stack<bool>();
    private Stack<bool> remove_steps = new Stack<bool>();
    private Stack<bool> addcards_steps = new Stack<bool>();

    /// <summary>
    /// Builds a new deal. It resets the undo history and all card lists and replaces the card
    /// objects, then shuffles. It deals 28 cards in a triangle over seven columns, one card to each
    /// reserve pile, the base card to the first foundation and the remaining 16 to the stock. It
    /// ends by re-sorting the cards and counting the playable moves.
    /// </summary>
    private void GenerateGame()
    {
        FXManager.Instance.PlaySound("shuffle");
        state = GameState.Game;
        move_steps = 0;

        // The undo history refers to the previous deal's cards, so it is emptied along with the
        // card lists.
        addcards_steps.Clear();

        card_steps.Clear();
        column_steps.Clear();
        undecked_steps.Clear();
        remove_steps.Clear();

        cards_deck.Clear();
        tmp_deck.Clear();
        foreach (List<Card> l in reserved_deck) l.Clear();
        // columns is cleared before the seven lists are re-added; otherwise each deal would append
        // seven more entries.
        columns.Clear();
        columns.Add(column1);
        columns.Add(column2);
        columns.Add(column3);
        columns.Add(column4);
        columns.Add(column5);
        columns.Add(column6);
        columns.Add(column7);
        foreach (List<Card> l in columns)
        {
            l.Clear();
        }
        rm_deck1.Clear();
        rm_deck2.Clear();
        rm_deck3.Clear();
        rm_deck4.Clear();

        // Destroying the old container removes every card of the previous deal; the new container
        // parents the 52 new cards.
        if (cards_container != null) Destroy(cards_container);
        cards_container = new GameObject();
        // Each card gets a layer position two above the previous one, 0 to 102 across the deck.
        int layer_position = 0;
        // Suits 0 to 3 and ranks 0 to 12, where 0 is the Ace and 12 the King, as the label code
        // below shows.
        for (int suit = 0; suit < 4; suit++)
        {
            for (int i = 0; i < 13; i++)
            {
                Card card_temp = Instantiate(card_pref);
                card_temp.SetParameters(i, (Card.Suits)suit, false, layer_position);
                card_temp.transform.parent = cards_container.transform;
                layer_position += 2;
                cards_deck.Add(card_temp);
                card_temp.ShowCard(false);
            }
        }
        // Cards are created hidden and in suit order, then MixCards shuffles them in place.
        MixCards();

        int column = 0;
        int row = 0;
        // tmp_deck starts as a copy of the shuffled deck; each dealt card is removed from it,
        // leaving the undealt cards in shuffled order.
        tmp_deck.AddRange(cards_deck);

        // Deals row by row across the columns, and row r fills columns r to 6. The chained ifs
        // push the start column past each column that is already full: on row 2, column 0 becomes
        // 1 and then 2. After row 6 the next card would start row 7, so the loop breaks. That
        // leaves 7+6+5+4+3+2+1 = 28 cards, and column i holds i+1 cards.
        foreach (Card c in cards_deck)
        {
            if (column == 0 && row > 0) column++;
            if (column == 1 && row > 1) column++;
            if (column == 2 && row > 2) column++;
            if (column == 3 && row > 3) column++;
            if (column == 4 && row > 4) column++;
            if (column == 5 && row > 5) column++;
            if (column == 6 && row > 6) break;

            columns[column].Add(c);
            tmp_deck.Remove(c);
            c.column = column;
            c.row = row;
            c.ShowCard(true);
            c.sorting_layer = row;
            column++;
            if (column > 6)
            {
                column = 0;
                row++;
            }
        }
        // The last seven stock cards go face up, one as the first card of each reserve pile at row
        // 0; 24 - 7 leaves 17 in the stock.
        for (int i = 0; i < 7; i++)
        {
            reserved_deck[i].Add(tmp_deck[tmp_deck.Count - 1]);
            tmp_deck[tmp_deck.Count - 1].reserved = true;
            tmp_deck[tmp_deck.Count - 1].column = i;
            tmp_deck[tmp_deck.Count - 1].row = 0;
            tmp_deck[tmp_deck.Count - 1].sorting_layer = 0;
            tmp_deck[tmp_deck.Count - 1].ShowCard(true);
            tmp_deck.Remove(tmp_deck[tmp_deck.Count - 1]);
        }
        column = 0;
        // The remaining stock cards are marked decked, with column and row set to their position 0
        // to 16 in the stock.
        foreach (Card c in tmp_deck)
        {
            c.decked = true;
            c.column = column;
            c.row = column;
            column++;
        }
        // The stock's last card becomes the base card. It is cleared of decked and reserved,
        // shown, and placed on the first foundation. That leaves 16 stock cards for AddReservedRow
        // to deal as rows of 7, 7 and 2.
        tmp_deck[tmp_deck.Count - 1].column = 0;
        tmp_deck[tmp_deck.Count - 1].row = 0;
        tmp_deck[tmp_deck.Count - 1].decked = false;
        tmp_deck[tmp_deck.Count - 1].reserved = false;
        tmp_deck[tmp_deck.Count - 1].sorting_layer = 0;
        tmp_deck[tmp_deck.Count - 1].ShowCard(true);
        tmp_deck[tmp_deck.Count - 1].RemoveCard();
        rm_deck1.Add(tmp_deck[tmp_deck.Count - 1]);

        base_card = tmp_deck[tmp_deck.Count - 1];
        tmp_deck.Remove(tmp_deck[tmp_deck.Count - 1]);
        // Foundation labels show the base rank: nominal 0 is "A", 1 to 9 read as nominal+1, and 10
        // to 12 are J, Q and K. Example: nominal 9 gives "10".
        string nom = string.Empty;
        if (base_card.nominal < 10 && base_card.nominal > 0) nom = "" + (base_card.nominal + 1);
        if (base_card.nominal == 0) nom = "A";
        if (base_card.nominal == 10) nom = "J";
        if (base_card.nominal == 11) nom = "Q";
        if (base_card.nominal == 12) nom = "K";
        gui.nominal1_txt.text = nom;
        gui.nominal2_txt.text = nom;
        gui.nominal3_txt.text = nom;
        // Empty-column labels show the rank one below the base, since only that rank may open an
        // empty column. Below an Ace this wraps to K, and below a 2 it is the Ace. Example: base
        // nominal 4 ("5") labels the columns "4".
        string nom2 = string.Empty;
        if (base_card.nominal < 10 && base_card.nominal > 1) nom2 = "" + (base_card.nominal);
        if (base_card.nominal == 1) nom2 = "A";
        if (base_card.nominal == 0) nom2 = "K";
        if (base_card.nominal == 10) nom2 = "10";
        if (base_card.nominal == 11) nom2 = "J";
        if (base_card.nominal == 12) nom2 = "Q";
        gui.table_nom1_txt.text = nom2;
        gui.table_nom2_txt.text = nom2;
        gui.table_nom3_txt.text = nom2;
        gui.table_nom4_txt.text = nom2;
        gui.table_nom5_txt.text = nom2;
        gui.table_nom6_txt.text = nom2;
        gui.table_nom7_txt.text = nom2;
        // Cards are re-sorted only after all placement fields are set, then the moves are counted
        // for the GUI.
        ResortCards();
        AwailableSteps();
    }

    /// <summary>
    /// Same level_seed gives the same deal, so RestartLevel replays the layout. Each card is keyed
    /// by a random int and read back in key order. A repeated key is drawn again, since
    /// SortedList.Add throws on equal keys.
    /// </summary>
    private void MixCards()
    {
        System.Random rnd = new System.Random(level_seed);
        SortedList<int, Card> sort_dict = new SortedList<int, Card>();
        foreach (Card c in cards_deck)
        {
            int key;
            do key = rnd.Next(); while (sort_dict.ContainsKey(key));
            sort_dict.Add(key, c);
        }
        cards_deck.Clear();
        for (int i = 0; i < sort_dict.Count; i++)
        {
            cards_deck.Add(sort_dict.Values[i]);
        }
    }

    /// <summary>
    /// Calls Resort on each card; used after any change to placement fields, drag flags or layout.
    /// </summary>
    private void ResortCards()
    {
        foreach (Card c in cards_deck)
        {
            c.Resort();
        }
    }

    /// <summary>
    /// Deals one card from the end of the stock onto each reserve pile, starting at pile 0, and
    /// stops early if the stock runs out; 16 stock cards give rows of 7, 7 and 2. The new card's
    /// row is the pile's count after adding, so a pile's second card gets row 2. The whole row is
    /// recorded as one undo entry with a null card.
    /// </summary>
    public void AddReservedRow()
    {
        FXManager.Instance.PlaySound("shuffle");
        for (int i = 0; i < 7; i++)
        {
            Card card_temp = tmp_deck[tmp_deck.Count - 1];
            card_temp.ShowCard(true);
            card_temp.reserved = true;
            card_temp.decked = false;
            card_temp.column = i;
            tmp_deck.Remove(card_temp);            
            reserved_deck[i].Add(card_temp);
            card_temp.row = reserved_deck[i].Count;
            card_temp.sorting_layer = reserved_deck[i].Count;
            // Checked after the card is taken, so the loop breaks right after the stock's last
            // card is placed.
            if (tmp_deck.Count == 0) break;
        }
        addcards_steps.Push(true);
        card_steps.Push(null);
        column_steps.Push(0);
        remove_steps.Push(false);
        undecked_steps.Push(false);
        AwailableSteps();
        ResortCards();
    }

    /// <summary>
    /// Starts a drag. A tableau card brings every card below it, and the drag is refused unless
    /// that run passes CheckColumn; a reserve card is dragged alone. On refusal temp_list is left
    /// empty, which makes DropColumn skip all placement.
    /// </summary>
    public void MoveColumn(Card start_card)
    {
        if (!start_card.reserved)
        {
            temp_list.Clear();
            // GetRange from the card's row to the column end relies on row being the list index.
            // Example: a card at row 2 in a 5-card column takes rows 2 to 4.
            temp_list.AddRange(columns[start_card.column].GetRange(start_card.row, columns[start_card.column].Count - start_card.row));
            if (!CheckColumn(temp_list))
            {
                temp_list.Clear();
                return;
            }
            temp_card = start_card;
            temp_card_tr = start_card.transform;
            move = true;
            
        }
        else
        {
            temp_list.Clear();
            temp_list.Add(start_card);
            temp_card = start_card;
            temp_card_tr = start_card.transform;
            move = true;
        }
        foreach (Card c in temp_list)
        {
            c.pan = true;
        }
        ResortCards();
    }

    /// <summary>
    /// Returns true when each card is one rank below the card before it and of the other colour,
    /// with a King allowed below an Ace. Clubs and Spades count as black, other suits as red. An
    /// empty or single-card list passes. Example: red 7, black 6, red 5 passes; red 7, red 6 fails.
    /// </summary>
    private bool CheckColumn(List<Card> l)
    {
        for (int i = 0; i < l.Count - 1; i++)
        {
            if (l[i].nominal - l[i + 1].nominal == 1)
            {
                string t1 = string.Empty;
                string t2 = string.Empty;
                if (l[i].suit == Card.Suits.Clubs || l[i].suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                if (l[i + 1].suit == Card.Suits.Clubs || l[i + 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";
                if (t1 == t2) return false;
            }
            else if (l[i].nominal == 0 && l[i + 1].nominal == 12)
            {
                string t1 = string.Empty;
                string t2 = string.Empty;
                if (l[i].suit == Card.Suits.Clubs || l[i].suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                if (l[i + 1].suit == Card.Suits.Clubs || l[i + 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";
                if (t1 == t2) return false;
            }
            else return false;
        }
        return true;
    }

    /// <summary>
    /// Ends a drag at the dragged top card's position. Below y 24.2 the drop targets a tableau
    /// column, above it a foundation; if no rule matches, no list changes. Either way the drag
    /// flags are cleared, the cards re-sorted, moves recounted, the GUI redrawn and a win checked.
    /// </summary>
    public void DropColumn()
    {
        if (temp_list.Count > 0)
        {
            if (temp_card_tr.position.y < 24.2f)
            {
                // Columns are centred at x = -24 + 8i and are 8 units wide. Example: x 10 lies in
                // 4..12 around centre 8, so it picks column 4. A drop outside all seven ranges
                // leaves column 0.
                int column = 0;
                for (int i = 0; i < 7; i++)
                {
                    float c_col = -24 + i * 8;
                    if (temp_card_tr.position.x > c_col - 4f && temp_card_tr.position.x < c_col + 4f)
                    {
                        column = i;
                    }
                }
                if (columns[column].Count > 0)
                {
                    // The target's last card must be one rank above the dragged card, or an Ace
                    // with a King dragged onto it.
                    if (columns[column][columns[column].Count - 1].nominal - temp_card.nominal == 1 || (columns[column][columns[column].Count - 1].nominal == 0 && temp_card.nominal == 12))
                    {
                        // Dropping a tableau run back on its own column does nothing. A reserve
                        // card's column field is its pile index, which can equal the target's
                        // index; the else-if below handles that case.
                        if (column != temp_card.column)
                        {
                            string t1 = string.Empty;
                            string t2 = string.Empty;
                            if (temp_card.suit == Card.Suits.Clubs || temp_card.suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                            if (columns[column][columns[column].Count - 1].suit == Card.Suits.Clubs || columns[column][columns[column].Count - 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";

                            if (t1 != t2)
                            {
                                card_steps.Push(temp_card);
                                column_steps.Push(temp_card.column);
                                remove_steps.Push(false);
                                addcards_steps.Push(false);
                                // For a tableau run, cut it from the source and give each card the
                                // target column and rows after the target's current end. Rows are
                                // computed before AddRange grows the target. Example: a 3-card
                                // target and a 2-card run give rows 3 and 4.
                                if (!temp_card.reserved)
                                {
                                    columns[temp_card.column].RemoveRange(temp_card.row, columns[temp_card.column].Count - temp_card.row);
                                    for (int i = 0; i < temp_list.Count; i++)
                                    {
                                        temp_list[i].column = column;
                                        temp_list[i].row = columns[column].Count + i;
                                    }
                                    undecked_steps.Push(false);
                                }
                                else
                                {
                                    // A reserve card leaves its pile and joins the tableau at the
                                    // target's end.
                                    reserved_deck[temp_card.column].Remove(temp_card);
                                    temp_card.reserved = false;
                                    undecked_steps.Push(true);
                                    temp_card.column = column;
                                    temp_card.row = columns[column].Count;
                                }
                                columns[column].AddRange(temp_list);
                                move_steps++;
                            }
                        }
                        //If dragging reserved card
                        else if (temp_card.reserved)
                        {
                            string t1 = string.Empty;
                            string t2 = string.Empty;
                            if (temp_card.suit == Card.Suits.Clubs || temp_card.suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                            if (columns[column][columns[column].Count - 1].suit == Card.Suits.Clubs || columns[column][columns[column].Count - 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";

                            if (t1 != t2)
                            {
                                reserved_deck[temp_card.column].Remove(temp_card);
                                card_steps.Push(temp_card);
                                column_steps.Push(temp_card.column);
                                remove_steps.Push(false);
                                addcards_steps.Push(false);
                                temp_card.reserved = false;
                                undecked_steps.Push(true);
                                columns[column].Add(temp_card);
                                temp_card.column = column;
                                temp_card.row = columns[column].Count - 1;
                                move_steps++;
                            }
                        }
                    }
                }
                else
                {
                    // Empty column: only the rank just below the base rank may open it. With an
                    // Ace base, base-1 is -1 and matches nothing, so the branch below lets a King
                    // in instead.
                    if (temp_card.nominal == base_card.nominal - 1)
                    {
                        card_steps.Push(temp_card);
                        column_steps.Push(temp_card.column);
                        remove_steps.Push(false);
                        addcards_steps.Push(false);
                        if (!temp_card.reserved)
                        {
                            columns[temp_card.column].RemoveRange(temp_card.row, columns[temp_card.column].Count - temp_card.row);
                            for (int i = 0; i < temp_list.Count; i++)
                            {
                                temp_list[i].column = column;
                                temp_list[i].row = columns[column].Count + i;
                            }
                            undecked_steps.Push(false);
                        }
                        else
                        {
                            reserved_deck[temp_card.column].Remove(temp_card);
                            temp_card.reserved = false;
                            undecked_steps.Push(true);
                            temp_card.column = column;
                            // The target column is empty, so the card takes row 0.
                            temp_card.row = 0;
                        }
                        columns[column].AddRange(temp_list);
                        move_steps++;
                    }
                    else
                    {
                        if (base_card.nominal == 0 && temp_card.nominal == 12)
                        {
                            card_steps.Push(temp_card);
                            column_steps.Push(temp_card.column);
                            remove_steps.Push(false);
                            addcards_steps.Push(false);
                            if (!temp_card.reserved)
                            {
                                columns[temp_card.column].RemoveRange(temp_card.row, columns[temp_card.column].Count - temp_card.row);
                                for (int i = 0; i < temp_list.Count; i++)
                                {
                                    temp_list[i].column = column;
                                    temp_list[i].row = columns[column].Count + i;
                                }
                                undecked_steps.Push(false);
                            }
                            else
                            {
                                reserved_deck[temp_card.column].Remove(temp_card);
                                temp_card.reserved = false;
                                undecked_steps.Push(true);
                                temp_card.column = column;
                                temp_card.row = 0;
                            }
                            columns[column].AddRange(temp_list);
                            move_steps++;
                        }
                    }
                }
            }
            else
            {
                // Above y 24.2 is the foundation row, and only a single card may go there. A
                // tableau card therefore must be the last card of its column.
                if (temp_list.Count == 1)
                {
                    // Foundation slots use the same x spacing as the first four columns, centred
                    // from -24 to 0; a drop outside them leaves slot 0.
                    int remove_deck = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        float c_col = -24 + i * 8;
                        if (temp_card_tr.position.x > c_col - 4f && temp_card_tr.position.x < c_col + 4f)
                        {
                            remove_deck = i;
                        }
                    }
                    List<Card>[] rm_list = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };                    
                    // A base-rank card may only start an empty foundation; any other rank must
                    // continue a non-empty one.
                    if (temp_card.nominal == base_card.nominal)
                    {
                        if (rm_list[remove_deck].Count == 0)
                        {
                            card_steps.Push(temp_card);
                            column_steps.Push(temp_card.column);
                            remove_steps.Push(true);
                            addcards_steps.Push(false);
                            if (!temp_card.reserved)
                            {
                                undecked_steps.Push(false);
                                columns[temp_card.column].Remove(temp_card);
                            }
                            else
                            {
                                temp_card.reserved = false;
                                undecked_steps.Push(true);
                                reserved_deck[temp_card.column].Remove(temp_card);
                            }
                            temp_card.RemoveCard();
                            rm_list[remove_deck].Add(temp_card);
                            temp_card.column = remove_deck;
                            temp_card.row = rm_list[remove_deck].Count;
                            move_steps++;
                        }
                    }
                    else
                    {
                        if (rm_list[remove_deck].Count > 0)
                        {
                            // Same suit and one rank above the top card, wrapping from King to
                            // Ace: an Ace on a King gives 0 - 12 = -12.
                            if (temp_card.nominal - rm_list[remove_deck][rm_list[remove_deck].Count - 1].nominal == 1 || temp_card.nominal - rm_list[remove_deck][rm_list[remove_deck].Count - 1].nominal == -12)
                            {
                                if (temp_card.suit == rm_list[remove_deck][rm_list[remove_deck].Count - 1].suit)
                                {
                                    card_steps.Push(temp_card);
                                    column_steps.Push(temp_card.column);
                                    if (!temp_card.reserved)
                                    {
                                        undecked_steps.Push(false);
                                        columns[temp_card.column].Remove(temp_card);
                                    }
                                    else
                                    {
                                        temp_card.reserved = false;
                                        undecked_steps.Push(true);
                                        reserved_deck[temp_card.column].Remove(temp_card);
                                    }
                                    remove_steps.Push(true);
                                    addcards_steps.Push(false);
                                    temp_card.RemoveCard();
                                    rm_list[remove_deck].Add(temp_card);
                                    temp_card.column = remove_deck;
                                    temp_card.row = rm_list[remove_deck].Count;
                                    move_steps++;
                                }
                            }
                        }
                    }
                }
            }



        }
        // Cleanup runs whether or not a move was made.
        foreach (Card c in temp_list)
        {
            c.pan = false;
        }
        ResortCards();
        move = false;
        AwailableSteps();

        gui.Redraw();
        CheckWinning();
    }

    /// <summary>
    /// Re-lays out the screen when the aspect ratio changes, moves dragged cards with the pointer,
    /// and maps Escape to the menu or to exit.
    /// </summary>
    void Update()
    {
        float aspect_ratio_temp = (float)Screen.width / Screen.height;
        if (aspect_ratio != aspect_ratio_temp) ResolutionChange();
        if (move)
        {
            Vector3 mouse_pos = cam.ScreenToWorldPoint(Input.mousePosition);
            for (int i = 0; i < temp_list.Count; i++)
            {
                // Each dragged card follows the pointer 2 units below the previous one and keeps
                // its own z.
                temp_list[i].tr.position = new Vector3(mouse_pos.x, mouse_pos.y - i * 2, temp_list[i].tr.position.z);
            }
        }
        // Escape opens the in-game menu during play and calls gui.Exit in any other state.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (state == GameState.Game)
            {
                gui.OpenMenu();
            }
            else
            {
                gui.Exit();
            }
        }
    }

    /// <summary>
    /// Undoes the newest history entry by popping one value from each of the five stacks. The click
    /// sound, re-sort and move recount run even when the history is empty.
    /// </summary>
    public void StepBack()
    {
        FXManager.Instance.PlaySound("click");
        if (card_steps.Count > 0)
        {
            Card step_card = card_steps.Pop();
            int col = column_steps.Pop();
            bool undeck = undecked_steps.Pop();
            bool remove_step = remove_steps.Pop();
            bool add_card = addcards_steps.Pop();
            // A move entry: undeck says whether to return the card to a reserve pile, and
            // remove_step whether to take it off a foundation.
            if (!add_card)
            {
                if (undeck)
                {
                    step_card.reserved = true;
                    if (remove_step)
                    {
                        step_card.removed = false;
                        List<Card>[] rm_list = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };
                        // step_card.column holds the foundation index at this point, set when the
                        // card was removed to it.
                        rm_list[step_card.column].Remove(step_card);
                        step_card.column = col;
                        reserved_deck[col].Add(step_card);
                        // Row is the pile's count after adding, the same numbering AddReservedRow
                        // gives reserve cards.
                        step_card.row = reserved_deck[col].Count;
                    }
                    else
                    {
                        // The card lies in the tableau column named by its column field.
                        columns[step_card.column].Remove(step_card);
                        step_card.column = col;
                        reserved_deck[col].Add(step_card);
                        step_card.row = reserved_deck[col].Count;
                    }
                }
                else
                {
                    if (remove_step)
                    {
                        // Clearing removed lets AwailableSteps count the card again.
                        step_card.removed = false;
                        List<Card>[] rm_list = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };
                        rm_list[step_card.column].Remove(step_card);
                        step_card.column = col;
                        // Row is set before Add, so it equals the card's index in the column.
                        step_card.row = columns[col].Count;
                        columns[col].Add(step_card);
                    }
                    else
                    {
                        // Moves back the dropped run, the card and all cards below it. Undo is
                        // last-in first-out, so that run still ends its column when its entry is
                        // popped.
                        List<Card> temp = columns[step_card.column].GetRange(step_card.row, columns[step_card.column].Count - step_card.row);
                        columns[step_card.column].RemoveRange(step_card.row, columns[step_card.column].Count - step_card.row);
                        for (int i = 0; i < temp.Count; i++)
                        {
                            temp[i].column = col;
                            temp[i].row = columns[col].Count + i;
                        }
                        columns[col].AddRange(temp);
                    }
                }
            }
            else
            {
                // A dealt-row entry. If the stock still has cards, the undone row was a full row
                // of seven.
                if (tmp_deck.Count > 0)
                {
                    // Returned from pile 6 down to pile 0, so the stock order matches the deal.
                    for (int i = 6; i >= 0; i--)
                    {
                        List<Card> l = reserved_deck[i];
                        l[l.Count - 1].decked = true;
                        l[l.Count - 1].reserved = false;
                        l[l.Count - 1].ShowCard(false);
                        tmp_deck.Add(l[l.Count - 1]);
                        l[l.Count - 1].row = tmp_deck.Count;
                        l[l.Count - 1].sorting_layer = tmp_deck.Count;
                        l.Remove(l[l.Count - 1]);
                    }
                }
                else
                {
                    // An empty stock means the undone row was the last one, which put two cards on
                    // piles 0 and 1 out of the 16 stock cards dealt as 7, 7 and 2.
                    for (int i = 1; i >= 0; i--)
                    {
                        reserved_deck[i][reserved_deck[i].Count - 1].decked = true;
                        reserved_deck[i][reserved_deck[i].Count - 1].reserved = false;
                        reserved_deck[i][reserved_deck[i].Count - 1].ShowCard(false);
                        tmp_deck.Add(reserved_deck[i][reserved_deck[i].Count - 1]);
                        reserved_deck[i][reserved_deck[i].Count - 1].row = tmp_deck.Count;
                        reserved_deck[i][reserved_deck[i].Count - 1].sorting_layer = tmp_deck.Count;
                        reserved_deck[i].Remove(reserved_deck[i][reserved_deck[i].Count - 1]);
                    }
                }
            }
        }
        ResortCards();
        AwailableSteps();
    }
    /// <summary>
    /// Hint buffers reused on each recount: hint1[k] is a card that can move, and hint2[k] the card
    /// it would land on, or null for an empty column or a foundation move with no target card.
    /// </summary>
    Card[] hint1 = new Card[150];
    Card[] hint2 = new Card[150];
    /// <summary>
    /// Scans each card in play, records each legal move it accepts into the hint buffers, then
    /// passes the count to the GUI. Tableau cards are checked as the top of a draggable run, and
    /// reserve cards only when they are the last card of their pile. It plays a click on every
    /// call, so each drop, undo and dealt row makes the sound.
    /// </summary>
    private void AwailableSteps()
    {
        FXManager.Instance.PlaySound("click");
        awailable_steps = 0;
        for (int i = 0; i < hint1.Length; i++) hint1[i] = null;
        for (int i = 0; i < hint2.Length; i++) hint2[i] = null;
        foreach (Card c in cards_deck)
        {
            // Cards on a foundation or still in the stock are skipped.
            if (!c.removed && !c.decked)
            {
                if (!c.reserved)
                {
                    foreach (List<Card> l in columns)
                    {
                        if (l.Count > 0)
                        {
                            // The target's last card is one rank above c, or it is an Ace and c is
                            // a King (0 - 12 = -12).
                            if (l[l.Count - 1].nominal - c.nominal == 1 || l[l.Count - 1].nominal - c.nominal == -12)
                            {
                                // Excludes c's own column.
                                if (c.column != l[l.Count - 1].column)
                                {
                                    // c can move only if it and every card below it form a valid
                                    // run.
                                    List<Card> temp = new List<Card>();
                                    for (int i = c.row; i < columns[c.column].Count; i++)
                                    {
                                        temp.Add(columns[c.column][i]);
                                    }
                                    if (CheckColumn(temp))
                                    {
                                        string t1 = string.Empty;
                                        string t2 = string.Empty;
                                        string t3 = string.Empty;
                                        if (c.suit == Card.Suits.Clubs || c.suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                                        if (l[l.Count - 1].suit == Card.Suits.Clubs || l[l.Count - 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";
                                        // t3 is the colour of the card directly above c, when c is
                                        // not first in its column.
                                        if (c.row != 0)
                                        {
                                            if (columns[c.column][c.row - 1].suit == Card.Suits.Clubs || columns[c.column][c.row - 1].suit == Card.Suits.Spades) t3 = "black"; else t3 = "red";
                                        }
                                        if (t1 != t2)
                                        {
                                            // If c already sits on a card of the other colour one
                                            // rank higher, or as a King on an Ace, moving it would
                                            // only shift an existing run. That target is skipped,
                                            // and continue goes on to the next column.
                                            if (c.row != 0 && t1 != t3)
                                            {
                                                if (columns[c.column][c.row - 1].nominal - c.nominal == 1) continue;
                                                if (columns[c.column][c.row - 1].nominal - c.nominal == -12) continue;
                                            }
                                                hint1[awailable_steps] = c;
                                                hint2[awailable_steps] = l[l.Count - 1];
                                                awailable_steps++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Empty column: the rank below the base, or a King when the base is an
                            // Ace (12 - 0 = 12).
                            if (c.nominal == base_card.nominal - 1 || c.nominal - base_card.nominal == 12)
                            {
                                // A card already heading its column gains nothing from moving to
                                // an empty one.
                                if (c.row != 0)
                                {
                                    List<Card> temp = new List<Card>();
                                    for (int i = c.row; i < columns[c.column].Count; i++)
                                    {
                                        temp.Add(columns[c.column][i]);
                                    }
                                    if (CheckColumn(temp))
                                    {
                                        hint1[awailable_steps] = c;
                                        hint2[awailable_steps] = null;
                                        awailable_steps++;
                                    }
                                }
                            }
                        }
                    }
                    // Foundation hint for a column's last card: same suit and one rank above the
                    // foundation's top card, with King to Ace wrapping as -12.
                    List<Card>[] rm_list = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };
                    foreach (List<Card> l in rm_list)
                    {
                        if (l.Count > 0)
                        {
                            if (c.nominal - l[l.Count - 1].nominal == 1 || c.nominal - l[l.Count - 1].nominal == -12)
                            {
                                if (c.suit == l[l.Count - 1].suit && c.row == columns[c.column].Count - 1)
                                {
                                    hint1[awailable_steps] = c;
                                    hint2[awailable_steps] = l[l.Count - 1];
                                    awailable_steps++;
                                }
                            }
                        }
                    }
                    // A base-rank card at the end of its column is offered as a foundation move
                    // with no target card.
                    if (c.nominal == base_card.nominal && c.row == columns[c.column].Count - 1)
                    {
                        hint1[awailable_steps] = c;
                        hint2[awailable_steps] = null;
                        awailable_steps++;
                    }
                }
                else
                {
                    // Only the last card of a reserve pile is playable; it moves alone, so no run
                    // checks are needed.
                    if (c == reserved_deck[c.column][reserved_deck[c.column].Count - 1])
                    {
                        foreach (List<Card> l in columns)
                        {
                            if (l.Count > 0)
                            {
                                // c.nominal - top == 12 is a King onto an Ace.
                                if (l[l.Count - 1].nominal - c.nominal == 1 || c.nominal - l[l.Count - 1].nominal == 12)
                                {
                                    string t1 = string.Empty;
                                    string t2 = string.Empty;
                                    if (c.suit == Card.Suits.Clubs || c.suit == Card.Suits.Spades) t1 = "black"; else t1 = "red";
                                    if (l[l.Count - 1].suit == Card.Suits.Clubs || l[l.Count - 1].suit == Card.Suits.Spades) t2 = "black"; else t2 = "red";
                                    if (t1 != t2)
                                    {
                                        hint1[awailable_steps] = c;
                                        hint2[awailable_steps] = l[l.Count - 1];
                                        awailable_steps++;
                                    }
                                }

                            }
                            else
                            {
                                if (c.nominal == base_card.nominal - 1 || c.nominal - base_card.nominal == 12)
                                {
                                    hint1[awailable_steps] = c;
                                    hint2[awailable_steps] = null;
                                    awailable_steps++;
                                }
                            }
                        }
                        List<Card>[] rm_list = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };
                        foreach (List<Card> l in rm_list)
                        {
                            if (l.Count > 0)
                            {
                                if (c.nominal - l[l.Count - 1].nominal == 1 || c.nominal - l[l.Count - 1].nominal == -12)
                                {
                                    if (c.suit == l[l.Count - 1].suit)
                                    {
                                        hint1[awailable_steps] = c;
                                        hint2[awailable_steps] = l[l.Count - 1];
                                        awailable_steps++;
                                    }
                                }
                            }
                        }
                        if (c.nominal == base_card.nominal)
                        {
                            hint1[awailable_steps] = c;
                            hint2[awailable_steps] = null;
                            awailable_steps++;
                        }
                    }
                }

            }
        }
        gui.awailable_steps = awailable_steps;
        gui.Redraw();
    }

    /// <summary>
    /// Recounts moves, highlights the hint at hint_nmbr and its target, then advances so repeated
    /// calls cycle through the hints. With three hints the calls show 0, 1, 2, then 0 again.
    /// </summary>
    public void ShowHint()
    {
        AwailableSteps();
        if (awailable_steps == 0) return;
        // A null slot means hint_nmbr is past the current list, which can shrink between calls, so
        // it restarts at 0. Since awailable_steps is at least 1, slot 0 is filled and the
        // recursion stops there.
        if (hint1[hint_nmbr] != null)
        {
            hint1[hint_nmbr].ShowHint();
        }
        else
        {
            hint_nmbr = 0;
            ShowHint();
            return;
        }
        if (hint2[hint_nmbr] != null)
        {
            hint2[hint_nmbr].ShowHint();
        }
        hint_nmbr++;
        if (hint_nmbr > 51)
        {
            hint_nmbr = 0;
        }
        if (hint_nmbr >= awailable_steps)
        {
            hint_nmbr = 0;
        }
    }

    /// <summary>
    /// Declares a win once each of the four foundations holds at least 13 cards; DropColumn calls
    /// it at its end.
    /// </summary>
    private void CheckWinning()
    {
        bool b = true;
        List<Card>[] deck = new List<Card>[4] { rm_deck1, rm_deck2, rm_deck3, rm_deck4 };
        foreach (List<Card> l in deck)
        {
            if (l.Count < 13)
            {
                b = false;
                break;
            }
        }
        if (b)
        {
            ChangeState(GameState.Win);
            FXManager.Instance.PlaySound("win");
        }
    }

    /// <summary>
    /// Sets the state and applies its side effects, then redraws the GUI. Game shows the cards and
    /// hides the banner, MainMenu destroys the current deal and shows the banner, ShowMenu hides
    /// the cards, and Win hides the banner. Game and ShowMenu use cards_container, so a deal must
    /// exist; after MainMenu destroys it, GenerateGame creates a new one.
    /// </summary>
    public void ChangeState(GameState st)
    {
        state = st;
        if (st == GameState.Game)
        {
            cards_container.SetActive(true);
            if (bannerView != null) bannerView.Hide();
        }
        else if (st == GameState.MainMenu)
        {
            Destroy(cards_container);
            if (bannerView != null) bannerView.Show();
        }
        else if (st == GameState.ShowMenu)
        {
            cards_container.SetActive(false);
        }
        else if (st == GameState.Win)
        {
            if (bannerView != null) bannerView.Hide();
        }
        gui.Redraw();
    }

    /// <summary>
    /// Deals again with the unchanged level_seed, so MixCards reproduces the same layout.
    /// </summary>
    public void RestartLevel()
    {
        GenerateGame();
        FXManager.Instance.PlaySound("click");
        if (bannerView != null) bannerView.Hide();
    }

    /// <summary>
    /// Picks a new seed from 0 up to but excluding int.MaxValue with Unity's Random.Range, then
    /// deals.
    /// </summary>
    public void NewLevel()
    {
        level_seed = Random.Range(0, int.MaxValue);
        GenerateGame();
        FXManager.Instance.PlaySound("click");
        if (bannerView != null) bannerView.Hide();
    }

    /// <summary>
    /// Toggles snd; the click plays only when sound is switched back on.
    /// </summary>
    public void SwitchSound()
    {
        if (snd)
        {
            snd = false;
        }
        else
        {
            snd = true;
            FXManager.Instance.PlaySound("click");
        }
    }

    /// <summary>
    /// Stores the new aspect ratio and picks a layout. A width at least equal to the height is
    /// horizontal, with orthographic size 32 and the camera at y 8. Narrower screens are vertical,
    /// with size 50, the camera at y -5 and a larger background. Example: 1920x1080 gives 1.78,
    /// horizontal; 1080x1920 gives 0.56, vertical. Cards re-sort only in the Game state.
    /// </summary>
    private void ResolutionChange()
    {
        aspect_ratio = (float)Screen.width / Screen.height;
        if (aspect_ratio >= 1f)
        {
            cam.orthographicSize = 32f;
            cam.transform.position = new Vector3(0, 8.0f, -10f);
            gui.app_name.transform.localScale = new Vector3(1f, 1f, 1f);
            gui.bg.transform.localScale = new Vector3(6, 6, 1);
            ornt = OrientationState.Horizontal;
            if (state == GameState.Game) ResortCards();
        }
        else
        {
            cam.orthographicSize = 50f;
            cam.transform.position = new Vector3(0, -5, -10f);
            gui.app_name.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            gui.bg.transform.localScale = new Vector3(8.8f, 8.8f, 1f);
            ornt = OrientationState.Vertical;
            if (state == GameState.Game) ResortCards();
        }
    }

    /// <summary>
    /// Random.Range(0, 3) returns 0, 1 or 2. One call in three shows a Unity Ads full-screen ad if
    /// one is ready and hides the banner; the other two show the banner.
    /// </summary>
    public void ShowAd()
    {
        if (Random.Range(0, 3) == 0)
        {
            if (UnityEngine.Advertisements.Advertisement.IsReady())
            {
                UnityEngine.Advertisements.Advertisement.Show();
            }
            if (bannerView != null) bannerView.Hide();
        }
        else
        {
            if (bannerView != null) bannerView.Show();
        }
    }

    /// <summary>
    /// Banner ad created by RequestBanner; the null checks elsewhere guard calls made before it
    /// exists.
    /// </summary>
    GoogleMobileAds.Api.BannerView bannerView;
    /// <summary>
    /// Creates a standard banner at the bottom of the screen, starts loading it and hides it at
    /// once; ChangeState, ShowAd and the level methods show or hide it later.
    /// </summary>
    public void RequestBanner()
    {
        bannerView = new GoogleMobileAds.Api.BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Bottom);
        GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
        bannerView.LoadAd(request);
        bannerView.Hide();
    }
}
