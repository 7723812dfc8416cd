/*
 * A pickable grid item with a value tier. The static tables are indexed by (int)Tier, so their
 * order must follow the enum. Setting tier also swaps the indicator material from
 * Game.tierMaterials. Update shows that indicator while some player targets the item or while it
 * is held, because OnGrab disables colliderCell and OnUngrab enables it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class Grabbable : MonoBehaviour
{
	public enum Tier { Crap, Bronze, Silver, Gold }

	/// <summary>
	/// Dollar value per tier: crap 0, bronze 1, silver 2, gold 4.
	/// </summary>
	public static int[]    Prices = { 0, 1, 2, 4 };
	public static string[] TierNames     = { "Crap", "Bronze", "Silver",  "Gold" };
	public static string[] TierNamesRich = { "<b><color=black>Crap</color></b>", "<color=#B98363>Bronze</color>", "<color=#808080>Silver</color>",  "<color=orange>Gold</color>" };

	public StockInfo.Type type;
	public ParticleSystem psDollars;
	public ParticleSystem psFire;
	public Transform      modelContainer;
	public Renderer       tierRenderer;
	public Collider       colliderCell;
	public Transform      arrowDown;
	[SerializeField] private Tier _tier = Tier.Bronze;
	public int            targetted;   // IconTarget may use this to help decide highlighting

	public Tier tier {
		get { return _tier; }
		set { _tier = value;
			tierRenderer.material = Singleton<Game>.Instance.tierMaterials[(int)_tier];
		}
	}

	public void SetItem(StockInfo item)
	{
		// Reparents the model under modelContainer at its origin and copies its type.
		item.transform.parent = modelContainer;
		item.transform.localPosition = Vector3.zero;
		type = item.type;
	}

	public void Snap()
	{
		var pos = transform.position;
		// Rounds x and z to whole units so the item sits on a grid cell; y is left as is.
		transform.position = new Vector3( Mathf.RoundToInt( pos.x ), pos.y, Mathf.RoundToInt( pos.z ) );
	}

	private void Start()
	{
	}

	private void Update()
	{
		tierRenderer.gameObject.SetActive( targetted > 0 || !colliderCell.enabled );
	}

	public void OnGrab(GameObject grabber)
	{
		colliderCell.enabled = false;
	}

	public void OnUngrab(GameObject grabber)
	{
		colliderCell.enabled = true;
	}
}
