/*
 * Drives the game through Program.Start and Program.Play and checks what the scene shows after
 * each step. Each Play string starts with a count and can name inputs held during it, as in "100
 * Vertical=1" or "2 Grab". The Host helpers load the Game scene, read UI text by object name, and
 * gather the items on the grid. Parallel runs are turned off at assembly level because every test
 * drives the same engine, scene and statics, such as Time.timeScale and Menu.score. The tests
 * cover grabbing, the tutorial, moving house between levels, the thieves and the ending.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the Game scene through the host and plays its first frame.
public static class Host
{
    public static Game Load()
    {
        // Restarts the engine for each test, so state from earlier tests is dropped before the
        // scene is read.
        Program.Start(1);
        Program.Play("1");
        // The singleton is read only after one frame has played.
        return Singleton<Game>.Instance;
    }

    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so this throws rather than
    /// returning empty text.
    /// </summary>
    public static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    /// <summary>
    /// Casting the 2D matrix flattens it in row-major order, so the order of the result, and which
    /// items are items[0] and items[1], follows the matrix layout. Empty cells are dropped.
    /// </summary>
    public static Grabbable[] Items(Game game) => game.matrix.Cast<Game.Cell>().Select(c => c.item).Where(i => i != null).ToArray();

    public static PlayerController Player(string name) => GameObject.Find(name).GetComponent<PlayerController>();

    // Puts the player, hands turned right, one cell left of the item, so that it targets it.
    public static void StandLeftOf(PlayerController p, Grabbable item) => p.transform.position = item.transform.position - new Vector3(1, 0, 0);
}

public class GameTests
{
    [Fact]
    public void Start_lays_out_parents_home_with_twenty_items()
    {
        var game = Load();
        Assert.Equal(20, Items(game).Length);
        Assert.Equal("Parent's home", Text("Title"));
        Assert.StartsWith("Welcome new subscribers!", Text("Tutorial"));
        Assert.StartsWith("<b>Score $0</b>", Text("Points"));
    }
}

public class PlayTests
{
    [Fact]
    public void Axes_push_player1_turn_its_hands_and_aim_at_the_cell_ahead()
    {
        Load();
        var p = Player("Player1");
        var start = p.transform.position;
        // One hundred frames with Vertical held push Player1 along +z.
        Program.Play("100 Vertical=1");
        Assert.True(p.transform.position.z > start.z + 2);
        // The right hand's local x axis must point almost straight up, with a y component above
        // 0.9.
        Assert.True((p.handRight.localRotation * new Vector3(1, 0, 0)).y > 0.9f);
        var aim = p.iconTarget.position - p.transform.position;
        // The target icon must sit about one cell ahead along +z, with x within ±0.6 and z between
        // 0.4 and 1.6.
        Assert.InRange(aim.x, -0.6f, 0.6f);
        Assert.InRange(aim.z, 0.4f, 1.6f);
    }

    [Fact]
    public void Grab_takes_puts_down_and_swaps_items()
    {
        var game = Load();
        var p = Player("Player1");
        var items = Items(game).ToList();
        Grabbable a = items[0], b = items[1];
        var cellA = a.transform.position;
        StandLeftOf(p, a);
        // Only the targeted item shows its tier renderer. Its neighbour b stays hidden.
        Program.Play("2");
        Assert.True(a.tierRenderer.gameObject.activeSelf);
        Assert.False(b.tierRenderer.gameObject.activeSelf);

        // Holding Grab takes a off its cell and shows its rich tier name and price.
        Program.Play("2 Grab");
        Assert.Same(a, p.grabbed);
        Assert.Null(game.GetItem(cellA));
        Assert.Equal(Grabbable.TierNamesRich[(int)a.tier] + " $" + Grabbable.Prices[(int)a.tier], p.txtPrice.text);
        // The icon is not red while the targeted cell is empty.
        Assert.NotEqual(Color.red, p.iconTarget.GetComponent<Renderer>().material.color);

        // A second Grab puts a back on the cell it came from and clears the price text.
        Program.Play("2 Grab");
        Assert.Null(p.grabbed);
        Assert.Same(a, game.GetItem(cellA));
        Assert.Equal("", p.txtPrice.text);

        Program.Play("2 Grab");
        var cellB = b.transform.position;
        StandLeftOf(p, b);
        Program.Play("1");
        // Carrying an item while aiming at an occupied cell turns the icon red.
        Assert.Equal(Color.red, p.iconTarget.GetComponent<Renderer>().material.color);
        // Grabbing an occupied cell while holding something swaps the two items, so a lands on b's
        // cell.
        Program.Play("2 Grab");
        Assert.Same(b, p.grabbed);
        Assert.Same(a, game.GetItem(cellB));
    }

    /// <summary>
    /// This subclass exists only to expose the inherited Grab to the test.
    /// </summary>
    class Hands : CharController { public void Take(Grabbable item) => Grab(item); }

    [Fact]
    public void A_character_refuses_a_second_item_while_it_holds_one()
    {
        var items = Items(Load());
        var hands = new GameObject("Hands").AddComponent<Hands>();
        hands.Take(items[0]);
        // The second item is refused, and its cell collider stays enabled, which shows it never
        // left the grid.
        hands.Take(items[1]);
        Assert.Same(items[0], hands.grabbed);
        Assert.True(items[1].colliderCell.enabled);
    }

    [Fact]
    public void A_first_grab2_brings_player2_in_to_play_with_its_own_controls()
    {
        Load();
        Assert.Null(GameObject.Find("Player2"));
        // Player2 exists only after the first Grab2 press.
        Program.Play("1 Grab2");
        var p2 = Player("Player2");
        Assert.NotNull(p2);
        float x1 = Player("Player1").transform.position.x, x2 = p2.transform.position.x;
        Program.Play("60 Horizontal2=1");
        Assert.True(p2.transform.position.x > x2 + 1);
        // Horizontal2 moves only Player2, and Player1's x stays the same.
        Assert.Equal(x1, Player("Player1").transform.position.x);
    }
}

public class GenerationTests
{
    // Cells of Parent's home that Living alone drops.
    static Vector3 SellCell(int i) => new Vector3(-9 + i % 3, 0, -8 + i / 3);

    // Puts valuables on the cells that the move sells until they are worth $6; returns the sum.
    static int SellSix(Game game)
    {
        int sum = 0, i = 0;
        // The list is copied first because ExtractItem and PutItem change the matrix that Items
        // reads.
        foreach (var item in Items(game).Where(it => it.tier != Grabbable.Tier.Crap && !game.IsInsideHome(it.transform.position)).ToList())
        {
            if (sum >= Game.MinSell)
                break;
            game.ExtractItem(item);
            item.transform.position = SellCell(i++);
            game.PutItem(item);
            sum += Grabbable.Prices[(int)item.tier];
            Program.Play("1");
            Assert.Contains($"Selling ${sum}", Text("Points"));
            Assert.Equal(sum < Game.MinSell, Text("Points").Contains("<color=red>"));
        }
        return sum;
    }

    [Fact]
    public void The_panel_shows_the_score_and_what_the_move_sells_in_red_under_six_dollars()
    {
        var game = Load();
        // A fresh home sells nothing, and the $0 is shown in red.
        Assert.Contains("<color=red>Selling $0</color>", Text("Points"));
        SellSix(game);
        // Selling changes only the Selling line. The score stays $0 until the move happens.
        Assert.StartsWith("<b>Score $0</b>", Text("Points"));
    }

    [Fact]
    public void The_tutorial_leads_from_a_grab_to_the_move_out_lesson_to_the_thieves_to_the_countdown()
    {
        var game = Load();
        var fsm = game.GetComponent<GameFSM>();
        StandLeftOf(Player("Player1"), Items(game)[0]);
        // One grab, plus one more frame, moves the tutorial to the move-out lesson.
        Program.Play("1 Grab");
        Program.Play("1");
        Assert.StartsWith("Soon you'll have to move out.", Text("Tutorial"));
        Assert.All(fsm.greenArrows, a => Assert.True(a.gameObject.activeSelf));
        // Every Silver-or-better item gets a down arrow, and the next home's outline is no longer
        // hidden.
        Assert.All(Items(game).Where(i => i.tier >= Grabbable.Tier.Silver), i => Assert.True(i.arrowDown.gameObject.activeSelf));
        Assert.False(game._nextLevelParent.GetComponent<AlphaOscillate>().hide);

        SellSix(game);
        Program.Play("1");
        // Reaching MinSell moves the tutorial on to the thieves and enables their dispatch.
        Assert.StartsWith("You can leave valuables outside", Text("Tutorial"));
        Assert.True(fsm.canDispatchRatmen);
        // No renderer of the next home uses the warning texture once enough is sold.
        Assert.DoesNotContain(game._nextLevelParent.transform.GetComponentsInChildren<Renderer>(), r => r.material.mainTexture == game.matWarning.mainTexture);

        Program.Play("500");
        Assert.StartsWith("Things on the new home", Text("Tutorial"));
        Assert.Equal("Move out!", Text("MoveOut"));
        Program.Play("750");
        // About 750 frames after the countdown begins, time slows to a quarter and the Move out
        // label is gone.
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Null(GameObject.Find("MoveOut"));
        while (game.generation < 2)
            Program.Play("1");
        // Normal speed returns once the game reaches generation 2.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void The_move_sells_burns_keeps_and_retiers_items_and_lays_out_the_next_home()
    {
        var game = Load();
        StandLeftOf(Player("Player1"), Items(game)[0]);
        Program.Play("1 Grab");
        int sold = SellSix(game);
        var kept = new List<Grabbable>();
        var burned = new List<Grabbable>();
        // The callbacks run in sell, keep, add, remove order, and null skips sell and add. It
        // records which items the move will keep or burn, so it must run before the move changes
        // the matrix.
        Level.ProcessDelta(game.levels[0], game.levels[1], null, (x, z) => kept.Add(game.matrix[x, z].item), null, (x, z) => burned.Add(game.matrix[x, z].item));
        kept.RemoveAll(i => i == null);
        burned.RemoveAll(i => i == null);
        // Captures the items on the fifteen sell cells, which form a 3 by 5 block, before the
        // move.
        var sellCells = Enumerable.Range(0, 15).Select(i => game.GetItem(SellCell(i))).Where(i => i != null).ToList();
        Program.Play("1300");
        Assert.Equal(1, game.generation);
        Assert.Equal("Living alone", Text("Title"));
        Assert.StartsWith($"<b>Score ${sold}</b>", Text("Points"));
        // Unity's overloaded == treats destroyed objects as null. Assert.Null checks only the
        // reference, so it cannot be used here.
        Assert.All(sellCells.Concat(burned), i => Assert.True(i == null));
        Assert.All(kept, i => Assert.True(i != null));
        // After the move, every item's tier equals its type's current tier in the stock.
        Assert.All(Items(game), i => Assert.Equal(game._stock.First(s => s.prefab.type == i.type).currentTier, i.tier));
        // The new home's tutorial has three paragraphs separated by blank lines.
        Assert.Equal(3, Text("Tutorial").Split("\n\n", System.StringSplitOptions.RemoveEmptyEntries).Length);
    }
}

public class LevelTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the engine restarts before every Level test.
    /// </summary>
    public LevelTests() => Program.Start(1);

    [Fact]
    public void Rect_sets_home_cells_and_rings_them_with_margin()
    {
        var l = new Level();
        // Rect(2,2,2,1) marks x 2 to 3 at z 2 as home (2). It rings them with margin (1) from x 1
        // to 4 and z 1 to 3, and x 5 stays 0.
        l.Rect(2, 2, 2, 1);
        Assert.Equal(2, l.tiles[2, 2]);
        Assert.Equal(2, l.tiles[3, 2]);
        Assert.Equal(1, l.tiles[1, 1]);
        Assert.Equal(1, l.tiles[4, 3]);
        Assert.Equal(0, l.tiles[5, 2]);
    }

    [Fact]
    public void SetTileMax_applies_the_offset_keeps_the_higher_value_and_skips_cells_off_the_grid()
    {
        var l = new Level();
        l.SetOffset(1, 1);
        // With offset (1,1), tile (0,0) lands at [1,1]. The later value 1 loses to the existing 3.
        l.SetTileMax(0, 0, 3);
        l.SetTileMax(0, 0, 1);
        // 19 plus 1 and -2 plus 1 both fall off the grid and are skipped, which leaves a single
        // nonzero tile.
        l.SetTileMax(19, 0, 2);
        l.SetTileMax(-2, 0, 2);
        Assert.Equal(3, l.tiles[1, 1]);
        Assert.Equal(1, l.tiles.Cast<int>().Count(t => t != 0));
    }

    [Fact]
    public void ProcessDelta_gives_each_cell_one_callback_and_skips_the_null_ones()
    {
        Level older = new Level(), newer = new Level();
        older.SetTileMax(0, 0, 2);
        older.SetTileMax(1, 0, 3);
        newer.SetTileMax(1, 0, 2);
        newer.SetTileMax(2, 0, 3);
        older.SetTileMax(3, 0, 4);
        var calls = new List<(string, int, int)>();
        // Going from older to newer, (0,0) goes 2 to 0 and is sold. (1,0) goes 3 to 2 and is kept.
        // (2,0) goes 0 to 3 and is added. (3,0) goes 4 to 0 and is removed.
        Level.ProcessDelta(older, newer, (x, z) => calls.Add(("sell", x, z)), (x, z) => calls.Add(("keep", x, z)),
            (x, z) => calls.Add(("add", x, z)), (x, z) => calls.Add(("remove", x, z)));
        // Every cell, empty ones included, gets exactly one callback.
        Assert.Equal(older.tiles.Length, calls.Count);
        Assert.Equal(older.tiles.Length, calls.Select(c => (c.Item2, c.Item3)).Distinct().Count());
        Assert.Contains(("sell", 0, 0), calls);
        Assert.Contains(("keep", 1, 0), calls);
        Assert.Contains(("add", 2, 0), calls);
        Assert.Contains(("remove", 3, 0), calls);

        calls.Clear();
        // The call is left without a fourth callback, so only the add case reports.
        Level.ProcessDelta(older, newer, null, null, (x, z) => calls.Add(("add", x, z)));
        Assert.Equal(new[] { ("add", 2, 0) }, calls);
    }
}

public class ThiefTests
{
    // Leaves one valuable outside the home, at the given place, and lets the thieves loose.
    static Grabbable LoneValuable(Game game, Vector3 at)
    {
        // Valuables outside the home are those the thieves may take.
        var outside = Items(game).Where(i => i.tier != Grabbable.Tier.Crap && !game.IsInsideHome(i.transform.position)).ToList();
        foreach (var item in outside.Skip(1))
            Object.Destroy(game.ExtractItem(item).gameObject);
        game.ExtractItem(outside[0]);
        outside[0].transform.position = at;
        Assert.True(game.PutItem(outside[0]));
        // Dispatch is enabled directly, without going through the tutorial.
        game.GetComponent<GameFSM>().canDispatchRatmen = true;
        return outside[0];
    }

    [Fact]
    public void A_thief_comes_in_takes_a_valuable_left_outside_and_leaves_with_it()
    {
        var game = Load();
        var item = LoneValuable(game, new Vector3(-10, 0, -10));
        bool came = false, took = false;
        // Destroyed Unity objects convert to false, so the loop stops once the item is gone, or
        // after 1000 frames.
        for (int i = 0; i < 1000 && item; i++)
        {
            Program.Play("1");
            // A thief counts as having come once it is active and no longer entering.
            came |= game.ratmen.Any(r => r.gameObject.activeSelf && !r.entering);
            took |= game.ratmen.Any(r => r.grabbed == item);
        }
        Assert.True(came && took);
        Assert.True(item == null);
        Assert.All(game.ratmen, r => Assert.False(r.gameObject.activeSelf));
    }

    [Fact]
    public void No_thief_is_sent_when_every_way_to_the_item_crosses_the_home()
    {
        var game = Load();
        var item = LoneValuable(game, Vector3.zero);
        for (int x = 0; x < game.matrixWidth; x++)
            for (int z = 0; z < game.matrixHeight; z++)
                game.matrix[x, z].inside = game.GetItem(new Vector3(x - 10, 0, z - 10)) != item;
        Program.Play("300");
        Assert.All(game.ratmen, r => Assert.False(r.gameObject.activeSelf));
        Assert.True(item != null);
    }

    [Fact]
    public void A_thief_takes_neither_crap_nor_an_item_inside_the_home()
    {
        var game = Load();
        var crap = game.ExtractItem(Items(game).First(i => i.tier == Grabbable.Tier.Crap));
        crap.transform.position = new Vector3(-10, 0, -10);
        game.PutItem(crap);
        var insideValuable = Items(game).First(i => i.tier != Grabbable.Tier.Crap && game.IsInsideHome(i.transform.position));
        var thief = game.ratmen[0];
        foreach (var item in new[] { crap, insideValuable })
        {
            // Each thief is placed directly on the item and activated, then given two frames to
            // try a grab.
            thief.transform.position = item.transform.position;
            thief.gameObject.SetActive(true);
            Program.Play("2");
            Assert.Null(thief.grabbed);
        }
    }
}

public class EndingTests
{
    [Fact]
    public void The_coffin_thief_carries_the_coffin_off_and_the_win_scene_shows_the_score()
    {
        var game = Load();
        for (int i = 0; i < 3; i++)
            game.NextGeneration();
        Program.Play("1");
        var panel = Text("Points");
        var score = Regex.Matches(panel, @"(Score|Selling) \$(\d+)").Sum(m => int.Parse(m.Groups[2].Value));
        // The expected score adds the panel's Score and Selling amounts to the prices of items on
        // tiles of levels[4] marked 2 or 3.
        score += game.levels[4].Matching(2).Concat(game.levels[4].Matching(3)).Select(c => game.matrix[c.x, c.z].item).Where(i => i != null).Sum(i => Grabbable.Prices[(int)i.tier]);
        game.NextGeneration();
        // The final step removes both players, and one frame later every thief is destroyed.
        Assert.Null(GameObject.Find("Player1"));
        Assert.Null(GameObject.Find("Player2"));
        Program.Play("1");
        Assert.All(game.ratmen, r => Assert.True(r == null));
        var coffin = Object.FindObjectsOfType<Grabbable>().Single(g => g.gameObject.name == "Coffin");
        bool carried = false;
        // Plays up to 1000 frames until the Win scene appears, noting whether coffinRatman ever
        // held the coffin.
        for (int i = 0; i < 1000 && GameObject.Find("Win") == null; i++)
        {
            Program.Play("1");
            carried |= game.coffinRatman && game.coffinRatman.grabbed == coffin;
        }
        // One more frame lets the Win scene write its text.
        Program.Play("1");
        Assert.True(carried);
        Assert.Equal("Rest in peace.\nScore: $" + score, Text("Win"));
    }

    [Fact]
    public void Replay_starts_a_new_game()
    {
        Program.Start(1);
        // The Win scene reads its score from Menu.score, set here without playing a game.
        Menu.score = 7;
        Engine.LoadScene("Win");
        Program.Play("1");
        Assert.Equal("Rest in peace.\nScore: $7", Text("Win"));
        // Clicking replays, and the Game scene comes back with a score of $0 and the tutorial from
        // its start.
        Program.Play("click");
        Assert.StartsWith("Welcome new subscribers!", Text("Tutorial"));
        Assert.StartsWith("<b>Score $0</b>", Text("Points"));
    }
}
