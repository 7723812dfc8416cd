/*
 * Runs a grid game in which items occupy cells of a matrix laid over the world XZ plane, and a
 * sequence of levels decides which cells count as inside the home. Awake builds the matrix, the
 * evolving stock prototypes and five levels, then seeds the first layout with items. Each frame,
 * Update sends ratmen after valuable items left outside, refreshes the sell/keep cash preview and
 * watches for the end of the game. NextGeneration compares the current level with the next one
 * through Level.ProcessDelta to sell, keep, refill or burn items, then advances tiers and swaps in
 * the preloaded tiles. Every grid lookup maps a world position to an index by rounding it and
 * subtracting matrixOffsetX/Z.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class Game : Singleton<Game>
{
    /// <summary>
    /// One entry per StockInfo found under stockConfig; prefab is an inactive template, and
    /// currentTier cycles through row `pattern` of patterns as offset advances in MutateTiers.
    /// </summary>
    [Serializable]
    public class EvolvingStock
    {
        public Grabbable.Tier currentTier;
        public Grabbable prefab;
        /// <summary>
        /// offset starts equal to pattern, so stocks start at different phases; pattern 2 gets
        /// patterns[2][2], Silver, on the first MutateTiers and then moves on to offset 3.
        /// </summary>
        public int pattern;
        public int offset;
    }

    public List<EvolvingStock> _stock;
    public Transform stockConfig;
    public Grabbable prefabGrabbable;
    public Grabbable prefabCoffinGb;
    public Text uiTitle;
 
    /// <summary>
    /// CashUpdate paints the selling total red when the summed prices of items about to be sold
    /// fall below this value.
    /// </summary>
    public const int MinSell=6;

    public int generation;
    public GameObject baseTileQuad;
    public Material[] tierMaterials;
    public Camera camScreen;
    public Material matFloorWood;
    public Material matFloorCement;
    public Material matFloorBlack;
    public Material matBorder;
    public Material matWarning;
    public Material[] matCoffin;

    /// <summary>
    /// A cell index is the rounded world coordinate minus this offset; with -10 and a width of 20,
    /// rounded world x from -10 to 9 is in range.
    /// </summary>
    public int matrixOffsetX = -10;
    public int matrixOffsetZ = -10;
    public int matrixWidth = 20;
    public int matrixHeight= 20;
    /// <summary>
    /// Counts items carried off screen by ratmen; _historyLitter counts Crap items burned outside.
    /// </summary>
    private int _historyStolen;
    private int _historyLitter;

    public List<Ratman> ratmen;
    public Ratman coffinRatman; 

    /// <summary>
    /// Seconds until the next ratman dispatch attempt; it is reset to 5 only when a dispatch
    /// succeeds, so failed attempts repeat every frame.
    /// </summary>
    private float _ratmanCooldown;

    /// <summary>
    /// item is the occupying Grabbable or null; ratmen only target non-Crap items on cells whose
    /// inside flag is false.
    /// </summary>
    public struct Cell
    {
        public Grabbable item;
        public bool inside;
    }

    /// <summary>
    /// Awake pops one shuffled row index per stock, so it supports only as many stocks as there are
    /// rows here; with a fifth stock the stack would be empty and Pop would throw.
    /// </summary>
    Grabbable.Tier[][] patterns =
    {
        new Grabbable.Tier[]{
            Grabbable.Tier.Crap,
            Grabbable.Tier.Bronze,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Gold,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Bronze,
        },

        new Grabbable.Tier[]{
            Grabbable.Tier.Crap,
            Grabbable.Tier.Bronze,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Gold,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Bronze,
        },

        new Grabbable.Tier[]{
            Grabbable.Tier.Crap,
            Grabbable.Tier.Bronze,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Gold,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Bronze,
        },

        new Grabbable.Tier[]{
            Grabbable.Tier.Crap,
            Grabbable.Tier.Bronze,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Gold,
            Grabbable.Tier.Silver,
            Grabbable.Tier.Bronze,
        },
    };

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so every index is reachable; an
    /// empty list makes the l[0] lookup throw.
    /// </summary>
    public static T Choice<T>(IList<T> l) { return l[UnityEngine.Random.Range(0, l.Count)]; }

    /// <summary>
    /// Treats the object as a unit cube centred on its position and reports whether that cube
    /// touches camScreen's view frustum.
    /// </summary>
    bool IsOnscreen(Transform xf)
    {
        var planes = GeometryUtility.CalculateFrustumPlanes(camScreen);
        return GeometryUtility.TestPlanesAABB(planes, new Bounds(xf.position, Vector3.one));
    }

    /// <summary>
    /// Lazily scans z rows and then x columns, handing the predicate the indices, the world
    /// position at y 0 and a copy of the cell, since Cell is a struct.
    /// </summary>
    public IEnumerable<Cell> Filter(Func<int, int, Vector3, Cell, bool> predicate)
    {
        for (int iz = 0; iz < matrix.GetLength(1); ++iz)
            for (int ix = 0; ix < matrix.GetLength(0); ++ix)
            {
                var cell = matrix[ix, iz];
                if (predicate(ix, iz, new Vector3(ix+matrixOffsetX, 0, iz+matrixOffsetZ), cell))
                    yield return cell;
            }
    }

    /// <summary>
    /// Has no bounds check; p = (3.4, y, -2.6) with offsets -10 gives (13, 0, 7).
    /// </summary>
    public Vector3Int MatrixIndicesFromPos(Vector3 p)
    {
        return new Vector3Int(Mathf.RoundToInt(p.x) - matrixOffsetX, 0, Mathf.RoundToInt(p.z) - matrixOffsetZ);
    }

    /// <summary>
    /// Inverse of MatrixIndicesFromPos, keeping p's height.
    /// </summary>
    public Vector3 PatchPos(Vector3 p, Vector3Int ip)
    {
        return new Vector3(ip.x + matrixOffsetX, p.y, ip.z + matrixOffsetZ);
    }

    /// <summary>
    /// Looks the cell up by the item's current position, so it only clears the right cell while the
    /// item still sits where it was put.
    /// </summary>
    public Grabbable ExtractItem(Grabbable item)
    {
        return GetItem(item.transform.position, extract:true);
    }

    /// <summary>
    /// Positions outside the matrix count as not home.
    /// </summary>
    public bool IsInsideHome(Vector3 p)
    {
        int ix = Mathf.RoundToInt(p.x) - matrixOffsetX;
        int iz = Mathf.RoundToInt(p.z) - matrixOffsetZ;
        if (ix < 0 || ix >= matrixWidth || iz < 0 || iz >= matrixHeight)
            return false;
        var cell = matrix[ix, iz];
        return cell.inside;

    }

    public Grabbable GetItem(Vector3 p, bool extract=false)
    {
        int ix = Mathf.RoundToInt(p.x) - matrixOffsetX;
        int iz = Mathf.RoundToInt(p.z) - matrixOffsetZ;
        if (ix < 0 || ix >= matrixWidth || iz < 0 || iz >= matrixHeight)
            return null;
        var r = matrix[ix, iz].item;
        if (extract) matrix[ix, iz].item = null;
        return r;
    }

    /// <summary>
    /// Refuses out-of-range or occupied cells; on success the item is recorded in the cell and
    /// snapped.
    /// </summary>
    public bool PutItem(Grabbable item)
    {
        int ix = Mathf.RoundToInt(item.transform.position.x) - matrixOffsetX;
        int iz = Mathf.RoundToInt(item.transform.position.z) - matrixOffsetZ;
        if (ix < 0 || ix >= matrixWidth || iz < 0 || iz >= matrixHeight || matrix[ix, iz].item!=null)
            return false;
        matrix[ix, iz].item = item;
        item.Snap();
        return true;
    }

    /// <summary>
    /// Indexed [x, z] with size matrixWidth by matrixHeight; Awake allocates it before any level or
    /// item touches it.
    /// </summary>
    public Cell[,] matrix;
    public Text uiPoints;
    private int points;

    private Level levelCurrent;
    public Level[] levels;

    void Awake(){
        matrix = new Cell[matrixWidth, matrixHeight];
        _fsm = GetComponent<GameFSM>();
        _player1 = GameObject.Find("Player1");
        _player2 = GameObject.Find("Player2");
        _player2.SetActive(false);
       
        // stock initialization
        var patternsIndices = new Stack<int>(Enumerable.Range(0, patterns.Length).OrderBy(x => UnityEngine.Random.value));
        var stocks = stockConfig.GetComponentsInChildren<StockInfo>();
        stockConfig.gameObject.SetActive(false);
        _stock = new List<EvolvingStock>();
        foreach(var stock in stocks)
        {
            var si = Instantiate(stock);
            var item = Instantiate(prefabGrabbable);
            // The template stays inactive; SpawnItems instantiates and activates copies of it.
            item.gameObject.SetActive(false);
            item.SetItem(si);
            var es = new EvolvingStock();
            es.prefab = item;
            es.pattern = patternsIndices.Pop();
            es.offset = es.pattern;
            _stock.Add(es);
        }
        Destroy(stockConfig.gameObject);
        // Sets currentTier once so the first SpawnItems calls can filter stock by tier.
        MutateTiers();
     
        // level creation
        levels = new Level[5];
        var xOffset = 1;
        var zOffset = 1;

        var level = levels[0] = new Level();
        level.title = "Parent's home";
        level.materials = new Material[]{null, matBorder, matFloorWood};
        level.SetOffset(xOffset, zOffset);
        level.Rect(0, 1, 5,5);
        level.Rect(7, 1, 4,5);
        level.Rect(5, 3, 2,2);

        level = levels[1] = new Level();
        level.title = "Living alone";
        level.materials = new Material[]{null, matBorder, matFloorCement};
        level.SetOffset(xOffset, zOffset);
        level.Rect(3, 1, 3,7);
        level.Rect(6, 1, 4,4);

        level = levels[2] = new Level();
        level.title = "Living cheap";
        level.materials = new Material[]{null, matBorder, matFloorWood};
        level.SetOffset(xOffset, zOffset);
        level.Rect(3, 3, 5,4);

        level = levels[3] = new Level();
        level.title = "Tokyo appartment";
        level.materials = new Material[]{null, matBorder, matFloorCement, null, matFloorBlack};
        level.SetOffset(xOffset, zOffset);
        level.Rect(4, 5, 4,2);
        level.Rect(5, 2, 1,2, 4);

        level = levels[4] = new Level();
        level.title = "R.I.P.";
        level.materials = new Material[]{null, matBorder, matCoffin[0], matCoffin[1]};
        level.SetOffset(xOffset, zOffset);
        level.SetTileMax(5,3,2);
        level.SetTileMax(5,2,3);

        _currentLevelParent = new GameObject("Level0");
        levels[0].CreateTiles(2, _currentLevelParent);
        levels[0].ResetGameCellsInside();

        // Stuffing level n°1
        var spotsInsideNotSell = new List<Vector3Int>();
        Level lvlSell = new Level();
        var matching = levels[0].Matching(1);
        Level.ProcessDelta(levels[0], levels[1],
            sell:(x,z) =>
            {
                lvlSell.SetTileMax(x, z, 1);
            },
            keep:(x,z) =>
            {
                spotsInsideNotSell.Add(new Vector3Int(x, 0, z));
            },
            add: (x, z) =>
            {
                spotsInsideNotSell.Add(new Vector3Int(x, 0, z));
            }
            );

        // Must run before lvlSell.CreateTiles, because it creates the _nextLevelParent those
        // warning tiles are attached to.
        PreLoadNextLevel();

        lvlSell.materials = new Material[]{null, matWarning};
        lvlSell.CreateTiles(1, _nextLevelParent);
            
        SpawnItems(amount:10, preferredSortedPositions:spotsInsideNotSell.OrderBy(x => UnityEngine.Random.value), minTier:Grabbable.Tier.Crap, maxTier:Grabbable.Tier.Silver);
        // spots is a deferred query, so each Take re-runs the filter and reshuffles; the seven
        // Bronze–Silver items therefore skip the cells the three Gold items just filled.
        var spots = matching.Where(ip=>matrix[ip.x, ip.z].item==null).OrderBy(x => UnityEngine.Random.value);
        SpawnItems(amount:3, preferredSortedPositions:spots.Take(3), minTier:Grabbable.Tier.Gold, maxTier:Grabbable.Tier.Gold);
        SpawnItems(amount:7, preferredSortedPositions:spots.Take(7), minTier:Grabbable.Tier.Bronze, maxTier:Grabbable.Tier.Silver);
    }

    /// <summary>
    /// Calls Kill on the current tiles' oscillator if there is one, then, except on the final
    /// level, builds tile kinds 2 and 3 of the next level under a new parent raised 0.01 to sit
    /// above the current tiles.
    /// </summary>
    void PreLoadNextLevel()
    {
        var osc = _currentLevelParent.GetComponent<AlphaOscillate>();
        if (osc)
            osc.Kill();

        if (lastGeneration)
            return;

        _nextLevelParent = new GameObject("Level"+(generation+1));
        _nextLevelParent.transform.position = Vector3.up * 0.01f;
        _nextLevelParent.AddComponent<AlphaOscillate>().freq = 0.1f;

        var l = levels[generation+1];
        l.CreateTiles(2, _nextLevelParent);
        l.CreateTiles(3, _nextLevelParent);
    }

    /// <summary>
    /// Walks from (x, z) by the step until it leaves the matrix. It returns false at the first
    /// inside cell, or true with the last in-range cell; from (3, 7) stepping (-1, 0) with nothing
    /// inside, it ends at (0, 7).
    /// </summary>
    bool CleanRun(int x, int z, int incX, int incZ, out int outX, out int outZ)
    {
        while(0<=x && x<matrixWidth && 0<=z && z<matrixHeight){
            if (matrix[x, z].inside) {
                outX = x;
                outZ = z;
                return false;
            }
            x+=incX;
            z+=incZ;
        }
        x-=incX;
        z-=incZ;

        outX = x;
        outZ = z;
        return true;
    }

    /// <summary>
    /// Takes an inactive ratman, looks for directions with no inside cell between the item and the
    /// matrix edge, and places the ratman beyond a random one of those edges, facing back toward
    /// the item.
    /// </summary>
    void TryDispatchRatman(Grabbable item)
    {
        var rm = ratmen.FirstOrDefault(r=>!r.gameObject.activeSelf);
        if (rm)
        {
            rm.entering = true;
            List<int> availableSpawners = new List<int>();

            // Each row holds an x step and a z step with exactly one of them nonzero, so CleanRun
            // always advances; columns 2 and 3 receive the edge cell.
            int[][] dirs = new int[][]
            {
                new int[]{-1, 0, 0, 0},
                new int[]{1, 0, 0, 0},
                new int[]{0, -1, 0, 0},
                new int[]{0, 1, 0, 0},
            };

            var p = MatrixIndicesFromPos(item.transform.position);

            for (int i = 0; i < dirs.Length; ++i)  // first two are x and z speeds
            {
                if (CleanRun(p.x, p.z, dirs[i][0], dirs[i][1], out dirs[i][2], out dirs[i][3])) // recorded in third and & fourth columns
                    availableSpawners.Add(i);
            }

            if (!availableSpawners.Any())
                return; // cancel spawning

            var spawner = dirs[Choice(availableSpawners)];
            // Starts three cells past the edge cell; an edge at index (0, 7) reached leftward
            // gives index (-3, 7), world x -13.
            rm.transform.position = PatchPos(rm.transform.position, new Vector3Int(spawner[2]+spawner[0]*3, 0, spawner[3]+spawner[1]*3));
            rm.SetDir(-spawner[0], -spawner[1]);

            rm.gameObject.SetActive(true);
            _ratmanCooldown = 5f;
        }
    }
    /// <summary>
    /// entering is cleared once a ratman is seen on screen; leaving the screen after that retires
    /// it, destroying any loot, re-arming entering and deactivating it for reuse.
    /// </summary>
    void RatmenUpdate()
    {
        _ratmanCooldown -= Time.deltaTime;
        if (_ratmanCooldown <= 0 && _fsm.canDispatchRatmen)
        {
            var cs = Filter((ix,iz,p,cell)=>!cell.inside && cell.item!=null && cell.item.tier!=Grabbable.Tier.Crap).ToList();
            if (cs.Any())
            {
                TryDispatchRatman(Choice(cs).item);
            }
        }

        foreach (var r in ratmen)
        {
            bool onscreen = IsOnscreen(r.transform);
            if (r.entering && onscreen)
            {
                r.entering = false;
            }

            if (!r.entering && !onscreen)
            {
                r.entering = true;
                if (r.grabbed)
                {
                    ++_historyStolen;
                    Destroy(r.Ungrab().gameObject);
                }
                r.gameObject.SetActive(false);
            }
        }
    }


    void SellItem(int x, int z)
    {
        var item = matrix[x, z].item;
        if (!item)
            return;
        // The price is both the particle count and the points added, as in CashUpdate's preview.
        var p = Grabbable.Prices[(int)item.tier];
        item.psDollars.transform.SetParent(null, true);
        item.psDollars.Emit(p);
        Destroy(item.psDollars.gameObject, 5);
        points += p;
        ExtractItem(item);
        Destroy(item.gameObject);
    }

    /// <summary>
    /// Stock is filtered by an inclusive tier range, falling back to all stock when nothing
    /// matches. Placement stops after `amount` items or when positions run out, so zero or a
    /// negative amount spawns nothing.
    /// </summary>
    void SpawnItems(int amount, IEnumerable<Vector3Int> preferredSortedPositions, Grabbable.Tier minTier, Grabbable.Tier maxTier)
    {
        var ss = _stock.Where(s=>minTier<=s.currentTier && s.currentTier<=maxTier).ToList();
        if (!ss.Any())
        {
            // trouble, screw up
            Debug.Log("NO STOCK FOR NEEDED TIERS!");
            ss = _stock;
        }
        foreach(var p in preferredSortedPositions)
        {
            --amount;
            if (amount < 0)
                break;
            var proto = Choice(ss);
            var item = Instantiate(proto.prefab);
            item.transform.position = new Vector3(p.x+matrixOffsetX, 0, p.z+matrixOffsetZ);
            // The tier comes from the prototype's currentTier rather than from the template
            // instance.
            item.tier = proto.currentTier;
            item.gameObject.SetActive(true);
            PutItem(item);
        }
    }

    /// <summary>
    /// Detaches the fire particles so they outlive the destroyed item and are cleaned up after 5
    /// seconds.
    /// </summary>
    void DestroyOutsideItem(int x, int z)
    {
        var item = matrix[x, z].item;
        if (!item)
            return;
        if (item.tier == Grabbable.Tier.Crap) ++_historyLitter;
        item.psFire.transform.SetParent(null, true);
        item.psFire.Emit(2);
        Destroy(item.psFire.gameObject, 5f);
        ExtractItem(item);
        Destroy(item.gameObject);
    }

    /// <summary>
    /// The modulo keeps the index inside the six-step row while offset keeps growing.
    /// </summary>
    void MutateTiers()
    {
        foreach(var s in _stock)
        {
            s.currentTier = patterns[s.pattern][s.offset % (patterns[s.pattern].Length)];
            ++s.offset;
        }
    }

    public bool lastGeneration { get { return generation == levels.Length-1; } }

    /// <summary>
    /// Previews NextGeneration by running the same delta without changing anything: sell-branch
    /// items versus keep and add items, with empty cells dropped, shown as price totals.
    /// </summary>
    void CashUpdate()
    {
        if (lastGeneration)
            return;
        List<Grabbable> sell=new List<Grabbable>();
        List<Grabbable> keep=new List<Grabbable>();

        Level.ProcessDelta(levels[generation], levels[generation+1],
            sell: (x, z) =>
            {
                sell.Add(matrix[x, z].item);
            },
            keep: (x, z) =>
            {
                keep.Add(matrix[x, z].item);
            },
            add: (x, z) =>
            {
                keep.Add(matrix[x, z].item);
            }
            );

        sell = sell.Where(x=>x!=null).ToList();
        keep = keep.Where(x=>x!=null).ToList();

        string warnL = string.Empty;
        string warnR = string.Empty;

        if (sell.Sum(x=>Grabbable.Prices[(int)x.tier]) < MinSell)
        {
            warnL = "<color=red>";
            warnR = "</color>";
        }

        uiPoints.text=string.Format("<b>Score ${0}</b>\n" +
            "<color=orange>{1}Selling ${3}{4}</color>\n" +
            "Keeping ${6}", points, warnL, sell.Count(), sell.Sum(x=>Grabbable.Prices[(int)x.tier]), warnR, keep.Count(), keep.Sum(x=>Grabbable.Prices[(int)x.tier]));

    }

    /// <summary>
    /// Ratmen stop on the final level; the coffin ratman leaving the screen records the score and
    /// loads the Win scene, and Player2 joins when Grab2 is pressed.
    /// </summary>
    void Update()
    {
        if (!lastGeneration)
            RatmenUpdate();
        CashUpdate();

        if (coffinRatman && lastGeneration)
        {
            if (coffinRatman.entering && IsOnscreen(coffinRatman.transform))
            {
                coffinRatman.entering = false;
            }
            if (!coffinRatman.entering && !IsOnscreen(coffinRatman.transform))
            {
                // Destroy takes effect at the end of the frame, so the score is still stored
                // before the scene loads.
                Destroy(this.gameObject);
                Menu.score = points;
                SceneManager.LoadScene("Win");
            }
        }
        if (!_player2.activeSelf && Input.GetButton("Grab2"))
        {
            _player2.SetActive(true);
        }
    }
    GameFSM _fsm;

    GameObject _player1, _player2;
    GameObject _currentLevelParent;
    public GameObject _nextLevelParent;
    int _goldSoldThisGen;

    /// <summary>
    /// ProcessDelta runs while the matrix still reflects the old level; the generation advances,
    /// tiers mutate and the preloaded tiles replace the current ones only afterwards.
    /// </summary>
    public void NextGeneration()
    {
        if (generation == (levels.Length-1))
        {
            Debug.Log("WIN");
            return;
        }

        var spawnSpots=new List<Vector3Int>();
        var kept = 0;

        Level.ProcessDelta(levels[generation], levels[generation+1],
            sell:(x,z)=> SellItem(x, z),
            keep:(x,z)=>
            {
                if (matrix[x, z].item != null)
                    ++kept;
                else
                    spawnSpots.Add(new Vector3Int(x, 0, z));
            },

            add:(x,z)=>
            {
                if (matrix[x, z].item != null)
                    ++kept;
                else
                    spawnSpots.Add(new Vector3Int(x, 0, z));
            },

            remove: (x, z) =>
              {
                  spawnSpots.Add(new Vector3Int(x, 0, z));
                  DestroyOutsideItem(x, z);
              }
            );

        ++generation;
        Debug.Log("GENERATION" + generation);
        uiTitle.text=levels[generation].title;

        // item evolution
        MutateTiers();

        Destroy(_currentLevelParent);
        _currentLevelParent = _nextLevelParent;
        _currentLevelParent.transform.position = Vector3.zero;
        levels[generation].CreateTiles(4, _currentLevelParent);
        levels[generation].ResetGameCellsInside();

        if (!lastGeneration)
        {
            // The new item count is 30 - 4 * generation - kept, so generation 2 with 12 kept items
            // spawns 6 items of any tier, never on an occupied cell or under either player.
            SpawnItems(30-generation*4-kept, spawnSpots.Where(ip=>matrix[ip.x, ip.z].item==null).Where(ip=>(ip!=MatrixIndicesFromPos(_player1.transform.position) && ip!=MatrixIndicesFromPos(_player2.transform.position))).OrderBy(x=>UnityEngine.Random.value), Grabbable.Tier.Crap, Grabbable.Tier.Gold);
            
            PreLoadNextLevel();
        }

        // Items already in the world take the mutated tier of the first stock prototype with the
        // same type.
        foreach (var grabbable in GameObject.FindObjectsOfType<Grabbable>())
        {
            foreach (var proto in _stock)
            {
                if (grabbable.type == proto.prefab.type)
                {
                    grabbable.tier = proto.currentTier;
                    break;
                }
            }
        }

        // The final level sells everything on tile kinds 2 and 3, removes the ratmen and their
        // loot, hides both players, spawns the coffin and sends the coffin ratman right at double
        // force, so Update can end the game.
        if (lastGeneration)
        {
            foreach(var spot in levels[generation].Matching(2).Concat(levels[generation].Matching(3)))
            {
                SellItem(spot.x, spot.z);
            }
            foreach(var ratman in ratmen)
            {
                if (ratman.grabbed)
                {
                    Destroy(ratman.grabbed.gameObject);
                }
                Destroy(ratman.gameObject);
            }
            Destroy(_currentLevelParent);
            var l = new Level();
            l.ResetGameCellsInside();
            _player1.SetActive(false);
            _player2.SetActive(false);

            Instantiate(prefabCoffinGb);
            coffinRatman.gameObject.SetActive(true);
            coffinRatman.entering = true;
            coffinRatman.moveForce *= 2f;
            coffinRatman.SetDir(1, 0);
        }
    }


    /// <summary>
    /// Lines sit half a unit off, so each drawn square is centred on the integer world coordinate
    /// that RoundToInt maps to that cell.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        float ox = matrixOffsetX - 0.5f;
        float oz = matrixOffsetZ - 0.5f;
        for (int x = 0; x <= matrixWidth; ++x)
            Gizmos.DrawLine(new Vector3(ox+x, 0.1f, oz), new Vector3(ox+x, 0.1f, oz+matrixHeight));

        for (int z = 0; z <= matrixHeight; ++z)
            Gizmos.DrawLine(new Vector3(ox, 0.1f, oz+z), new Vector3(ox+matrixWidth, 0.1f, oz+z));
    }
}
