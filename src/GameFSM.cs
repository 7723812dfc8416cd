/*
 * Runs the game flow as a state machine: two tutorial steps, then a timed loop of normal play,
 * move-out and next generation. Start enters TutGrabBox. Each frame Update counts `timer` down and
 * checks the current state's exit condition. ChangeState applies the entry effects of the new
 * state, such as UI text, arrows and a fresh timer. The order is TutGrabBox, then TutMoveOut once
 * a player grabs, then TutRatmen once DetectSell passes Game.MinSell, then LevelMoveOut when the
 * timer runs out, then NextGeneration, which falls straight into LevelNormal, whose timer leads
 * back to LevelMoveOut.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameFSM : MonoBehaviour
{
	public enum State
	{
		Init,
		TutGrabBox,
		TutMoveOut,
		TutRatmen,
		LevelNormal,
		LevelMoveOut,
		NextGeneration,
	}

	/// <summary>
	/// Length of LevelNormal in scaled seconds. Update also uses it to end the post-tutorial slow
	/// motion one second into the level.
	/// </summary>
	private const float LevelNormalTime = 25f;

	/// <summary>
	/// Set true on entering TutRatmen and never cleared in this class.
	/// </summary>
	public bool canDispatchRatmen;
	public bool levelTimer;
	public Text uiTutorial;
	public Text uiMoveOut;
	public Transform[] greenArrows;
	/// <summary>
	/// Decremented every frame in every state. Only TutRatmen, LevelNormal and LevelMoveOut reset
	/// it and react to it reaching zero.
	/// </summary>
	public float timer;

	/// <summary>
	/// Set on the first move-out after the tutorial. NextGeneration applies quarter-speed time
	/// while it is set, and the LevelNormal branch of Update clears it.
	/// </summary>
	private bool slowdown;
	private State current;

	/// <summary>
	/// {0} receives a stock's colored plural name and {1} its rich tier name; see the
	/// NextGeneration case.
	/// </summary>
	private static string[] NewsPhrases = new string[] {
		"Just for today {0} are valued {1}!",
		"In a change of events {0} changed their value to {1}.",
		"In other news now {0}'s net worth is {1}",
		"{0} lately had change of fashion selling just for {1}",
		"Is {1} for {0} too much or too little? You'll be surprised.",
	};

	/// <summary>
	/// Sums the prices of items on cells that belong to the current home but not the next one,
	/// which are the items that get sold. Needs levels[generation+1] to exist.
	/// </summary>
	private bool DetectSell()
	{
		var game = Singleton<Game>.Instance;
		var items = new List<Grabbable>();
		// Only the sell callback is given, so items holds the cell item of each tile that is home
		// now but not next generation. Empty cells add null, which the filter below drops.
		// Example: a gold (4) and a silver (2) give 6, which is then compared with Game.MinSell.
		Level.ProcessDelta(game.levels[game.generation], game.levels[game.generation+1],
			(x,z) => items.Add(game.matrix[x,z].item), null, null, null);
		return items.Where(it => it != null).Sum(it => Grabbable.Prices[(int)it.tier]) >= Game.MinSell;
	}

	private void Start()
	{
		ChangeState( State.TutGrabBox );
		// Keeps the next-home layout hidden until TutMoveOut reveals it.
		Singleton<Game>.Instance._nextLevelParent.GetComponent<AlphaOscillate>().hide = true;
		foreach (var arrow in greenArrows) {
			arrow.gameObject.SetActive( false );
		}
	}

	private void ChangeState(State to)
	{
		// The previous state is captured before it is overwritten, so LevelMoveOut can tell
		// whether it follows the tutorial.
		var from = current;
		current = to;
		switch (to)
		{
		case State.TutGrabBox:
			uiTutorial.text = "Welcome new subscribers!\n\nFor starters just grab an item (Space or joystick button).\n\n"
				+ "Items have different values, from <b><color=black>crap</color></b>, <color=#B98363>bronze</color>, <color=#808080>silver</color> and up to <color=orange>gold</color>.";
			break;

		case State.TutMoveOut:
			uiTutorial.text = "Soon you'll have to move out.\n\nThings left on your <color=green>current home</color> will be sold (green part).\n\n"
				+ "You must <b>sell at least $"+ Game.MinSell +"</b> in valuables to survive.";
			// Marks every silver and gold item with its down arrow and tints gold ones yellow,
			// pointing at what is worth selling.
			foreach (var gb in FindObjectsOfType<Grabbable>().Where(gb => gb.tier >= Grabbable.Tier.Silver )) {
				gb.arrowDown.gameObject.SetActive(true);
				if (gb.tier == Grabbable.Tier.Gold)
					gb.arrowDown.GetComponent<Renderer>().material.color = Color.yellow;
			}
			var alpha = Singleton<Game>.Instance._nextLevelParent.GetComponent<AlphaOscillate>();
			foreach (var arrow in greenArrows) {
				arrow.gameObject.SetActive( true );
			}
			alpha.hide = false;
			// Restarts the oscillation phase so the reveal begins from the same point each time.
			alpha.t      = 0f;
			break;

		case State.TutRatmen:
			foreach (var arrow in greenArrows) {
				arrow.gameObject.SetActive( false );
			}
			// Removes the children of the next-level layout whose texture matches the warning
			// material.
			foreach( Transform xf in Singleton<Game>.Instance._nextLevelParent.transform.OfType<Transform>().Where(
				xf => xf.GetComponent<Renderer>().material.mainTexture == Singleton<Game>.Instance.matWarning.mainTexture ) )
				Destroy( xf.gameObject );
			foreach (var gb in FindObjectsOfType<Grabbable>()) {
				gb.arrowDown.gameObject.SetActive( false );
			}
			canDispatchRatmen = true;
			uiTutorial.text = "You can leave valuables outside... but they <i>might</i> dissapear.\n\n"
				+ "A second player can join any time pressing their action button.";
			// TutRatmen shares its Update branch with LevelNormal, so after these 10 seconds it
			// moves to LevelMoveOut like a normal level would.
			timer = 10f;
			break;

		case State.LevelNormal:
			timer = LevelNormalTime;
			break;

		case State.LevelMoveOut:
			if (from == State.TutRatmen) {
				uiTutorial.text = "Things on the new home (blinking layout) will be kept and will <color=magenta>change</color> their value up or down!, "
					+ "you might want to keep some as investment.";
				slowdown = true;
			}
			// 15 matches the InverseLerp range in Update, so the fade runs from full to zero over
			// this phase.
			timer = 15f;
			uiMoveOut.gameObject.SetActive(true);
			break;

		case State.NextGeneration:
			if (slowdown) {
				// fixedDeltaTime is scaled by the same factor, so physics still steps about 50
				// times per real second while game time runs at a quarter.
				Time.timeScale       = 0.25f;
				Time.fixedDeltaTime  = 0.02f*0.25f;
			}
			uiMoveOut.gameObject.SetActive(false);
			Singleton<Game>.Instance.NextGeneration();
			// Update text
			var phrases = NewsPhrases.OrderBy(x => Random.value).ToList();
			var stock = Singleton<Game>.Instance._stock.OrderBy(x => Random.value).ToList();
			var result = string.Empty;
			// At most three headlines, and fewer if there are fewer stocks; for example, 5 phrases
			// and 2 stocks give 2 lines.
			int count = Mathf.Min( phrases.Count, stock.Count, 3 );
			for (int i = 0; i < count; i++)
			{
				var info = stock[i].prefab.GetComponentInChildren<StockInfo>();
				result += string.Format( phrases[i],
					string.Format("<color={0}>{1}</color>", info.richColor, info.namePlural ),
					Grabbable.TierNamesRich[(int)stock[i].currentTier] )
				+ "\n\n";
			}
			uiTutorial.text = result;
			// NextGeneration is never a resting state: it runs its effects and hands over to
			// LevelNormal in the same call.
			ChangeState( State.LevelNormal );
			break;
		}
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		switch (current)
		{
		default:
			break;

		case State.TutGrabBox:
			// Player2 may be absent, so it is null-checked, while Player1 is looked up without a
			// check.
			var player2 = GameObject.Find("Player2");
			if (GameObject.Find("Player1").GetComponent<PlayerController>().grabbed ||
				(player2 != null && player2.GetComponent<PlayerController>().grabbed ))
				ChangeState(State.TutMoveOut);
			break;

		case State.TutMoveOut:
			if (DetectSell())
				ChangeState(State.TutRatmen);
			foreach (var arrow in greenArrows) {
				var apos = arrow.gameObject.transform.position;
				// Bobs the arrows between heights 2 and 4 at 0.5 cycles per second.
				apos.y = Mathf.Sin( Time.time*2*Mathf.PI*0.5f ) + 3f;
				arrow.gameObject.transform.position = apos;
			}
			break;

		case State.TutRatmen:
		case State.LevelNormal:
			// At quarter speed, Time.deltaTime is scaled, so dropping one unit below 25 takes
			// about four real seconds before normal speed returns.
			if (slowdown && timer < LevelNormalTime-1f) {
				Time.timeScale      = 1;
				Time.fixedDeltaTime = 0.02f;
				slowdown = false;
			}
			if (timer <= 0f)
				ChangeState(State.LevelMoveOut);
			break;

		case State.LevelMoveOut:
			// Fade
			var t = Mathf.InverseLerp(0f, 15f, timer);
			uiMoveOut.color = Color.Lerp(Color.white, Color.red, Mathf.Sin(Time.time * t)*0.5f + 0.5f);
			// Alpha freq
			var alpha = Singleton<Game>.Instance._nextLevelParent.GetComponent<AlphaOscillate>();
			alpha.freq = Mathf.Lerp(0.5f, 2.5f, t);
			if (timer <= 0f)
				ChangeState( State.NextGeneration );
			break;
		}
	}
}
