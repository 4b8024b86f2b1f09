/*
 * Each test plays the game through the host's typed commands and checks three things: the screen
 * text that Run returns, the console output captured in output, and fields of the scene's objects.
 * Tests that begin with "restart" depend on getting the same deal every time, which lets them
 * assert exact piles such as "QH KD 4D 3S". Drag presses a card, moves the pointer and releases
 * it. Pile reads one labelled line of a screen, and Table compares whole layouts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The game played from the start, as a player plays it.
public class JobTests : Play
{
    [Fact]
    public void FirstFrameSetsTheCameraHidesTheBannerAndShowsTheMainMenu()
    {
        // 32 is the size for 1280 by 720; RotationLaysTheScreenOutAgain expects the same value
        // after turning back.
        Assert.Equal(32f, host.game.cam.orthographicSize);
        Assert.Equal("banner: loaded\nbanner: hidden\n", output.ToString());
        Assert.StartsWith("state MainMenu, panel main_menu_panel", host.Show());
    }

    [Fact]
    public void NewLevelDealsAFreshTable()
    {
        string screen = Run("play");
        Assert.NotEqual(1, host.game.level_seed);
        for (int n = 1; n <= 7; n++)
        {
            // Column n shows n face-up cards, and each reserve starts with one card.
            Assert.Equal(n, Pile(screen, "column " + n).Split(' ').Count(c => c != "##"));
            Assert.Single(Pile(screen, "reserve " + n).Split(' '));
        }
        Assert.Equal("16", Pile(screen, "stock"));
        // [..^1] drops the suit letter. A base "3" is index 2 in RANKS, and (2 + 12) % 13 = 1
        // gives "2" on the column labels; a base "A" wraps to "K".
        string rank = Pile(screen, "foundation 1")[..^1];
        string below = RANKS[(System.Array.IndexOf(RANKS, rank) + 12) % 13];
        Assert.Contains($"labels: foundations {rank} {rank} {rank}, columns {string.Join(" ", Enumerable.Repeat(below, 7))}", screen);
        Assert.EndsWith("banner: hidden\n", output.ToString());
    }

    [Fact]
    public void RestartDealsTheSameTableAgain()
    {
        string first = Run("restart");
        Drag("3C", X(3), COLUMN_Y);
        // The moves counter is reset too, since the whole screen must match.
        Assert.Equal(first, Run("restart"));
    }

    [Fact]
    public void DragToAColumnLandsOrSnapsBack()
    {
        Run("restart");
        // 3S comes from reserve 1 onto 4D, so reserve 1 is left empty.
        string screen = Drag("3S", X(3), COLUMN_Y);
        Assert.Equal("QH KD 4D 3S", Pile(screen, "column 3"));
        Assert.Equal("", Pile(screen, "reserve 1"));

        Run("restart");
        Drag("3C", X(3), COLUMN_Y);
        // 4D carries the 3C lying on it, and both land on column 5.
        screen = Drag("4D", X(5), COLUMN_Y);
        Assert.Equal("QH KD", Pile(screen, "column 3"));
        Assert.Equal("9C QC KC 5S 4D 3C", Pile(screen, "column 5"));

        // No release is sent yet, so the card follows the pointer into lane 2 at x = -16. The drop
        // is refused and it returns to column 1 at -24, and the move count stays at 2.
        Run("press 8H", $"move {X(2)} {COLUMN_Y}");
        Assert.Equal(-16f, Card("8H").tr.position.x, 3);
        screen = Run("release");
        Assert.Equal("8H", Pile(screen, "column 1"));
        Assert.Equal(-24f, Card("8H").tr.position.x);
        Assert.StartsWith("moves 2,", screen.Split('\n')[1]);
    }

    [Fact]
    public void DragToAFoundationBuildsUpFromTheBase()
    {
        Run("restart");
        Drag("4H", X(1), FOUNDATION_Y);
        Drag("5H", X(1), FOUNDATION_Y);
        string screen = Drag("3C", X(2), FOUNDATION_Y);
        Assert.Equal("3H 4H 5H", Pile(screen, "foundation 1"));
        Assert.Equal("3C", Pile(screen, "foundation 2"));
        // 3S cannot go onto 5H, so it stays in reserve 1.
        screen = Drag("3S", X(1), FOUNDATION_Y);
        Assert.Equal("3S", Pile(screen, "reserve 1"));
    }

    [Fact]
    public void PressingTheStockDealsReserveRowsOfSevenSevenAndTwo()
    {
        Run("restart");
        string screen = Run("press stock");
        // The stock is dealt in rows of 7, 7 and 2 (16, then 9, 2 and 0), so two reserves end with
        // 4 cards and the rest with 3.
        Assert.Equal("9", Pile(screen, "stock"));
        Assert.All(Enumerable.Range(1, 7), n => Assert.Equal(2, Pile(screen, "reserve " + n).Split(' ').Length));
        screen = Run("press stock", "press stock");
        Assert.Equal("0", Pile(screen, "stock"));
        Assert.Equal(new[] { 4, 4, 3, 3, 3, 3, 3 }, Enumerable.Range(1, 7).Select(n => Pile(screen, "reserve " + n).Split(' ').Length));
    }

    [Fact]
    public void UndoTakesBackEveryKindOfMoveNewestFirst()
    {
        string dealt = Table(Run("restart"));
        Drag("3S", X(2), FOUNDATION_Y);
        Drag("4H", X(1), FOUNDATION_Y);
        Drag("3C", X(3), COLUMN_Y);
        Drag("4D", X(5), COLUMN_Y);
        Drag("5H", X(1), FOUNDATION_Y);
        Run("press stock", "press stock", "press stock");
        // The first four undos take back three stock rows and the 5H move; four more undos reach
        // the deal, and one more with nothing left to undo changes nothing.
        string screen = Run("undo", "undo", "undo", "undo");
        Assert.Equal("3H 4H", Pile(screen, "foundation 1"));
        Assert.Equal("9C QC KC 5S 4D 3C", Pile(screen, "column 5"));
        Assert.Equal("16", Pile(screen, "stock"));
        screen = Run("undo", "undo", "undo", "undo");
        Assert.Equal(dealt, Table(screen));
        Assert.Equal(dealt, Table(Run("undo")));
    }

    [Fact]
    public void HintsMarkEachAvailableMoveInTurn()
    {
        string screen = Run("restart");
        Assert.Contains("available moves 5", screen);
        string[] marked = Enumerable.Range(0, 6).Select(i => string.Join(" ", Run("hint").Split(' ', '\n').Where(c => c.EndsWith("*")))).ToArray();
        // Six hints cycle through the five moves, so the sixth marks the same card as the first.
        Assert.Equal(5, marked.Take(5).Distinct().Count());
        Assert.Equal(marked[0], marked[5]);
        Assert.Contains(marked, m => m.Contains("3S*"));
        // Two more half-second frames use up the one-second tint.
        Assert.DoesNotContain("*", Run("undo", "undo"));
    }

    [Fact]
    public void TheLastCardOntoTheFoundationsWins()
    {
        Run("restart");
        // Ranks start at index 2 and wrap through % 13, so count 13 gives 3 to K, A, 2, and spades
        // at 12 stop at A, leaving 2S as the last card.
        string Suit(string s, int count) => string.Join(" ", Enumerable.Range(2, count).Select(i => RANKS[i % 13] + s));
        Lay(new[] { Suit("H", 13), Suit("C", 13), Suit("D", 13), Suit("S", 12) }, NO_RESERVES, new[] { "2S", "", "", "", "", "", "" });
        string screen = Drag("2S", X(4), FOUNDATION_Y);
        Assert.StartsWith("state Win, panel win_panel", screen);
        Assert.EndsWith("sound: win\n", output.ToString());
    }

    [Fact]
    public void TheMenuHidesTheCardsShowsAnAdAndLeads()
    {
        string table = Table(Run("restart"));
        // The buffer is cleared so that only what the menu prints is checked.
        output.GetStringBuilder().Clear();
        string screen = Run("menu");
        Assert.StartsWith("state ShowMenu, panel menu_panel", screen);
        Assert.DoesNotContain("column 1:", screen);
        Assert.Matches("ad: a full-screen ad was shown|banner: shown", output.ToString());
        Assert.Equal(table, Table(Run("resume")));
        // Escape on the opened menu keeps it open, and escape on the main menu quits; "exit" quits
        // again because Run goes on after a quit.
        Assert.StartsWith("state ShowMenu", Run("key escape"));
        screen = Run("mainmenu");
        Assert.StartsWith("state MainMenu, panel main_menu_panel", screen);
        Assert.DoesNotContain("column 1:", screen);
        Assert.EndsWith("banner: shown\n", output.ToString());
        Run("key escape");
        Assert.EndsWith("quit\n", output.ToString());
        Run("exit");
        Assert.EndsWith("quit\nquit\n", output.ToString());
    }

    [Fact]
    public void SoundOffPlaysNothingAndSoundOnClicks()
    {
        Run("restart", "sound");
        output.GetStringBuilder().Clear();
        // With the sound off, neither a hint nor a stock press plays anything; switching the sound
        // back on clicks.
        Run("hint", "press stock");
        Assert.DoesNotContain("sound:", output.ToString());
        Run("sound");
        Assert.Equal("sound: click\n", output.ToString());
    }

    [Fact]
    public void RotationLaysTheScreenOutAgain()
    {
        // These are the portrait values; turning back restores the camera size of 32 and a
        // background scale of 6.
        Run("restart", "screen 720 1280");
        Assert.Equal(50f, host.game.cam.orthographicSize);
        Assert.Equal(-5f, host.game.cam.transform.position.y);
        Assert.Equal(0.8f, host.game.gui.app_name.transform.localScale.x);
        Assert.Equal(8.8f, host.game.gui.bg.transform.localScale.x);
        Run("screen 1280 720");
        Assert.Equal(32f, host.game.cam.orthographicSize);
        Assert.Equal(6f, host.game.gui.bg.transform.localScale.x);
    }

    [Fact]
    public void MoreGamesOpensAStoreLinkAndHides()
    {
        Assert.Contains("more games shown", Run("more"));
        // The store link is only printed, as the opened URL.
        Run("store market://details?id=solitaire");
        Assert.EndsWith("open URL: market://details?id=solitaire\n", output.ToString());
        Assert.Contains("more games hidden", Run("close"));
        Assert.Contains("more games shown", Run("more"));
    }
}
