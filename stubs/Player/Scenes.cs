// Stands in for the game's two Unity scenes, "Game" and "Win": builds in code only the objects and
// field values that the scripts look up, with blank placeholders for all art.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        Engine.scenes["Game"] = BuildGame;
        Engine.scenes["Win"] = BuildWin;
    }

    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Make<T>(string name, Transform parent, float x = 0, float y = 0, float z = 0) where T : Component, new()
    {
        return Make(name, parent, x, y, z).AddComponent<T>();
    }

    static Text Label(string name, string text)
    {
        var label = Make<Text>(name, null);
        label.text = text;
        return label;
    }

    static void BuildGame()
    {
        // Looks down on the 20x20 grid (x and z from -10 to 9): sees all of it, not three cells beyond.
        var cam = Make<Camera>("Camera", null, -0.5f, 19, -0.5f);
        cam.transform.localRotation = Quaternion.Euler(90, 0, 0);
        var prefabs = Make("Prefabs", null);
        prefabs.SetActive(false);

        var game = Make<Game>("Game", null);
        var fsm = game.gameObject.AddComponent<GameFSM>();
        game.camScreen = cam;
        game.tierMaterials = new[] { new Material(), new Material(), new Material(), new Material() };
        game.matFloorWood = new Material();
        game.matFloorCement = new Material();
        game.matFloorBlack = new Material();
        game.matBorder = new Material();
        game.matWarning = new Material();
        game.matCoffin = new[] { new Material(), new Material() };
        game.baseTileQuad = Make<Renderer>("Tile", prefabs.transform).gameObject;
        game.prefabGrabbable = Item("Item", prefabs.transform, 0, 0);
        game.prefabCoffinGb = Item("Coffin", prefabs.transform, -4, -6);

        game.stockConfig = Make("Stock", null).transform;
        var stock = new[] { ("#B5651D", "boxes"), ("red", "balls"), ("magenta", "pills"), ("black", "vinyls") };
        for (int i = 0; i < stock.Length; i++)
        {
            var info = Make<StockInfo>(((StockInfo.Type)i).ToString(), game.stockConfig);
            info.type = (StockInfo.Type)i;
            (info.richColor, info.namePlural) = stock[i];
        }

        game.uiTitle = Label("Title", "Parent's home");
        game.uiPoints = Label("Points", "");
        fsm.uiTutorial = Label("Tutorial", "");
        fsm.uiMoveOut = Label("MoveOut", "Move out!");
        fsm.uiMoveOut.gameObject.SetActive(false);
        fsm.greenArrows = new[] { Make("Arrow", null, -7, 3, -3).transform, Make("Arrow", null, -1, 3, -3).transform };

        Player("1", -7, -6);
        Player("2", -1, -6);
        game.ratmen = Enumerable.Range(0, 3).Select(i => Thief("Ratman", -20, 0)).ToList();
        // Off-screen to the left, in the coffin's row.
        game.coffinRatman = Thief("CoffinRatman", -14, -6);
    }

    static Grabbable Item(string name, Transform parent, float x, float z)
    {
        var item = Make<Grabbable>(name, parent, x, 0, z);
        var xf = item.transform;
        item.psDollars = Make<ParticleSystem>("Dollars", xf);
        item.psFire = Make<ParticleSystem>("Fire", xf);
        item.modelContainer = Make("Model", xf).transform;
        item.tierRenderer = Make<Renderer>("Tier", xf, 0, 1, 0);
        item.colliderCell = Make<Collider>("Cell", xf);
        item.arrowDown = Make<Renderer>("ArrowDown", xf, 0, 2, 0).transform;
        item.arrowDown.gameObject.SetActive(false);
        return item;
    }

    static T Character<T>(string name, float x, float z) where T : CharController, new()
    {
        var c = Make<T>(name, null, x, 0, z);
        var xf = c.transform;
        // With moveForce 10 this drag gives about 3 cells a second.
        c.gameObject.AddComponent<Rigidbody>().drag = 3;
        c.body = Make("Body", xf).transform;
        c.handLeft = Make("HandLeft", xf).transform;
        c.handRight = Make("HandRight", xf).transform;
        c.grabPosition = Make("GrabPosition", xf, 0, 1, 0).transform;
        return c;
    }

    static void Player(string n, float x, float z)
    {
        var suffix = n == "1" ? "" : n;
        var p = Character<PlayerController>("Player" + n, x, z);
        p.CtrlHoriz = "Horizontal" + suffix;
        p.CtrlVert = "Vertical" + suffix;
        p.CtrlGrab = "Grab" + suffix;
        p.iconTarget = Make<Renderer>("IconTarget", p.transform).transform;
        p.iconTarget.GetComponent<Renderer>().material = new Material();
        p.txtPrice = Make<TextMesh>("Price" + n, p.transform, 0, 2, 0);
    }

    static Ratman Thief(string name, float x, float z)
    {
        var r = Character<Ratman>(name, x, z);
        var trigger = Make<Collider>("Proximity", r.transform);
        trigger.isTrigger = true;
        r.proximityTrigger = trigger.transform;
        r.gameObject.SetActive(false);
        return r;
    }

    static void BuildWin()
    {
        var win = Make<Text>("Win", null);
        win.text = "Rest in peace.";
        win.gameObject.AddComponent<Menu>();
        Label("Replay", "Replay");
    }
}
