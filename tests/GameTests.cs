using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static Game Load(int seed = 1)
    {
        Program.Start(seed);
        Program.Play("1");
        return Singleton<Game>.Instance;
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    static Grabbable[] Items(Game game) => game.matrix.Cast<Game.Cell>().Select(c => c.item).Where(i => i != null).ToArray();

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
    static Game Load() { Program.Start(1); Program.Play("1"); return Singleton<Game>.Instance; }

    static PlayerController Player(string name) => GameObject.Find(name).GetComponent<PlayerController>();

    // Puts the player, hands turned right, one cell left of the item, so that it targets it.
    static void StandLeftOf(PlayerController p, Grabbable item) => p.transform.position = item.transform.position - new Vector3(1, 0, 0);

    [Fact]
    public void Axes_push_player1_turn_its_hands_and_aim_at_the_cell_ahead()
    {
        Load();
        var p = Player("Player1");
        var start = p.transform.position;
        Program.Play("100 Vertical=1");
        Assert.True(p.transform.position.z > start.z + 2);
        Assert.True((p.handRight.localRotation * new Vector3(1, 0, 0)).y > 0.9f);
        var aim = p.iconTarget.position - p.transform.position;
        Assert.InRange(aim.x, -0.6f, 0.6f);
        Assert.InRange(aim.z, 0.4f, 1.6f);
    }

    [Fact]
    public void Grab_takes_puts_down_and_swaps_items()
    {
        var game = Load();
        var p = Player("Player1");
        var items = game.matrix.Cast<Game.Cell>().Select(c => c.item).Where(i => i != null).ToList();
        Grabbable a = items[0], b = items[1];
        var cellA = a.transform.position;
        StandLeftOf(p, a);
        Program.Play("2");
        Assert.True(a.tierRenderer.gameObject.activeSelf);
        Assert.False(b.tierRenderer.gameObject.activeSelf);

        Program.Play("2 Grab");
        Assert.Same(a, p.grabbed);
        Assert.Null(game.GetItem(cellA));
        Assert.Equal(Grabbable.TierNamesRich[(int)a.tier] + " $" + Grabbable.Prices[(int)a.tier], p.txtPrice.text);
        Assert.NotEqual(Color.red, p.iconTarget.GetComponent<Renderer>().material.color);

        Program.Play("2 Grab");
        Assert.Null(p.grabbed);
        Assert.Same(a, game.GetItem(cellA));
        Assert.Equal("", p.txtPrice.text);

        Program.Play("2 Grab");
        var cellB = b.transform.position;
        StandLeftOf(p, b);
        Program.Play("1");
        Assert.Equal(Color.red, p.iconTarget.GetComponent<Renderer>().material.color);
        Program.Play("2 Grab");
        Assert.Same(b, p.grabbed);
        Assert.Same(a, game.GetItem(cellB));
    }

    class Hands : CharController { public void Take(Grabbable item) => Grab(item); }

    [Fact]
    public void A_character_refuses_a_second_item_while_it_holds_one()
    {
        var items = Load().matrix.Cast<Game.Cell>().Select(c => c.item).Where(i => i != null).ToList();
        var hands = new GameObject("Hands").AddComponent<Hands>();
        hands.Take(items[0]);
        hands.Take(items[1]);
        Assert.Same(items[0], hands.grabbed);
        Assert.True(items[1].colliderCell.enabled);
    }

    [Fact]
    public void A_first_grab2_brings_player2_in_to_play_with_its_own_controls()
    {
        Load();
        Assert.Null(GameObject.Find("Player2"));
        Program.Play("1 Grab2");
        var p2 = Player("Player2");
        Assert.NotNull(p2);
        float x1 = Player("Player1").transform.position.x, x2 = p2.transform.position.x;
        Program.Play("60 Horizontal2=1");
        Assert.True(p2.transform.position.x > x2 + 1);
        Assert.Equal(x1, Player("Player1").transform.position.x);
    }
}
