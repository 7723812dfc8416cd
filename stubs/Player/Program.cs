// Stands in for Unity's player: loads the "Game" scene, plays frames on typed input lines and
// shows the screen as text (every active UI Text and TextMesh, then the board).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--seed");
        Start(i >= 0 ? int.Parse(args[i + 1]) : Environment.TickCount);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Play(line);
            Console.Write(Screen());
        }
    }

    public static void Start(int seed)
    {
        UnityEngine.Random.InitState(seed);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f;
        Scenes.Register();
        Engine.LoadScene("Game");
    }

    /// <summary>
    /// "N [Axis=value ...] [Button ...]" plays N frames with those held, a button down on the
    /// first; "click" presses the Win scene's Replay button.
    /// </summary>
    public static void Play(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        if (words[0] == "click")
        {
            Object.FindObjectOfType<Menu>()?.Replay();
            Play("2");
            return;
        }
        var axes = words.Skip(1).Where(w => w.Contains('=')).ToDictionary(w => w.Split('=')[0], w => float.Parse(w.Split('=')[1]));
        var buttons = words.Skip(1).Where(w => !w.Contains('=')).ToList();
        for (int frame = 0; frame < int.Parse(words[0]); frame++)
        {
            Input.Hold(axes, buttons, frame == 0);
            Engine.Frame();
        }
    }

    public static string Screen()
    {
        var s = new StringBuilder();
        foreach (var t in Object.FindObjectsOfType<Text>())
            s.AppendLine(t.gameObject.name + ": " + t.text);
        foreach (var t in Object.FindObjectsOfType<TextMesh>().Where(t => t.text != ""))
            s.AppendLine(t.gameObject.name + ": " + t.text);
        var game = Object.FindObjectOfType<Game>();
        if (game == null)
            return s.ToString();
        var board = new char[game.matrixHeight, game.matrixWidth];
        foreach (var i in Enumerable.Range(0, board.Length))
            board[i / game.matrixWidth, i % game.matrixWidth] = game.matrix[i % game.matrixWidth, i / game.matrixWidth].inside ? '#' : ' ';
        if (!game.lastGeneration)
            Level.ProcessDelta(game.levels[game.generation], game.levels[game.generation + 1],
                (x, z) => board[z, x] = '.', (x, z) => board[z, x] = '#', (x, z) => board[z, x] = ':', (x, z) => board[z, x] = ' ');
        var marks = new List<(Vector3, char)>();
        marks.AddRange(Object.FindObjectsOfType<Grabbable>().Where(g => g.colliderCell.enabled).Select(g => (g.transform.position, "cbsg"[(int)g.tier])));
        marks.AddRange(Object.FindObjectsOfType<Ratman>().Select(r => (r.transform.position, 'R')));
        marks.AddRange(Object.FindObjectsOfType<PlayerController>().Select(p => (p.transform.position, p.gameObject.name.Last())));
        foreach (var (pos, c) in marks)
        {
            var ip = game.MatrixIndicesFromPos(pos);
            if (ip.x >= 0 && ip.x < game.matrixWidth && ip.z >= 0 && ip.z < game.matrixHeight)
                board[ip.z, ip.x] = c;
        }
        for (int z = game.matrixHeight - 1; z >= 0; z--)
            s.Append('|').Append(Enumerable.Range(0, game.matrixWidth).Select(x => board[z, x]).ToArray()).AppendLine("|");
        return s.ToString();
    }
}
