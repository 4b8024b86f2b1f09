/*
 * Checks the game's move and deal rules on the scene Play builds: each test restarts, lays chosen
 * cards with Lay, drags them by pointer position and reads the piles back from the printed screen.
 * A refused drag shows as a pile left unchanged or a table snapshot that stays equal.
 */
using Xunit;

// The rules that the drags, the deal and undo rest on.
public class RuleTests : Play
{
    [Fact]
    public void AColumnTakesTheRankBelowOfTheOtherColourAndAnEmptyOneTheRankBelowTheBase()
    {
        Run("restart");
        Lay(new[] { "3H", "", "", "" }, NO_RESERVES, new[] { "6H", "7H", "7S", "AS", "KH", "", "5D 2C" });
        // 7H is the same colour as 6H, so the drop is refused and 6H stays in column 1.
        Assert.Equal("6H", Pile(Drag("6H", X(2), COLUMN_Y), "column 1"));
        Assert.Equal("7S 6H", Pile(Drag("6H", X(3), COLUMN_Y), "column 3"));
        // Ranks wrap, so KH counts as the rank below AS.
        Assert.Equal("AS KH", Pile(Drag("KH", X(4), COLUMN_Y), "column 4"));
        Drag("2C", X(7), COLUMN_Y);
        // With base 3H an empty column takes only a 2, so 5D is refused and 2C is then accepted.
        Assert.Equal("", Pile(Drag("5D", X(6), COLUMN_Y), "column 6"));
        Assert.Equal("2C", Pile(Drag("2C", X(6), COLUMN_Y), "column 6"));

        // Base AH wraps the rank below it round to K.
        Lay(new[] { "AH", "", "", "" }, NO_RESERVES, new[] { "KS", "", "", "", "", "", "" });
        Assert.Equal("KS", Pile(Drag("KS", X(2), COLUMN_Y), "column 2"));
    }

    [Fact]
    public void OnlyARunThatHoldsTogetherIsDragged()
    {
        Run("restart");
        // 9D 8D repeats a colour and JC 9H skips a rank, so neither moves; 2D AS KH holds together
        // and goes onto 3S.
        Lay(new[] { "3H", "", "", "" }, NO_RESERVES, new[] { "4D 3S", "9D 8D", "JC 9H", "3C 2D AS KH", "", "", "" });
        string table = Table(host.Show());
        Drag("9D", X(5), COLUMN_Y);
        Drag("JC", X(5), COLUMN_Y);
        Assert.False(Card("9D").pan);
        Assert.Equal(table, Table(host.Show()));
        string screen = Drag("2D", X(1), COLUMN_Y);
        Assert.Equal("4D 3S 2D AS KH", Pile(screen, "column 1"));
        Assert.Equal("3C", Pile(screen, "column 4"));
    }

    [Fact]
    public void AFoundationTakesOneCardOfItsSuitOneRankUp()
    {
        Run("restart");
        // Foundation 1 waits for AH after KH; AD has the wrong suit, 5S skips 4S and 3D carries 2S
        // with it.
        Lay(new[] { "3H 4H 5H 6H 7H 8H 9H 10H JH QH KH", "3S", "", "" }, NO_RESERVES, new[] { "AD", "AH", "5S", "4S", "3D 2S", "", "" });
        string table = Table(host.Show());
        Drag("AD", X(1), FOUNDATION_Y);
        Drag("5S", X(2), FOUNDATION_Y);
        Drag("5S", X(4), FOUNDATION_Y);
        Drag("3D", X(3), FOUNDATION_Y);
        Assert.Equal(table, Table(host.Show()));
        Drag("AH", X(1), FOUNDATION_Y);
        string screen = Drag("4S", X(2), FOUNDATION_Y);
        Assert.EndsWith("KH AH", Pile(screen, "foundation 1"));
        Assert.Equal("3S 4S", Pile(screen, "foundation 2"));
    }

    [Fact]
    public void ASeedThatRepeatsAKeyStillDeals()
    {
        host.game.level_seed = 1803467;
        Assert.Equal("16", Pile(Run("restart"), "stock"));
    }

    [Fact]
    public void AnUndoneRowIsDealtAgainTheSame()
    {
        Run("restart");
        string dealt = Table(Run("press stock"));
        Assert.Equal(dealt, Table(Run("undo", "press stock")));
    }

    [Fact]
    public void BelowABaseOfTwoTheColumnsAreLabelledAce()
    {
        host.game.level_seed = 57;
        Assert.Contains("columns A A A A A A A", Run("restart"));
    }
}
