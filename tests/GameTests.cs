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
