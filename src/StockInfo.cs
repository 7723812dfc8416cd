/*
 * Per-model stock data: type, style, and the rich color and plural name used in news headlines.
 */
using UnityEngine;

public class StockInfo : MonoBehaviour
{
	public enum Type     { Box, Ball, Pill, Vinyls }
	public enum Style    { Magenta, Red, Black, Wooden, Cardboard }
	
	public Type   type;
	public Style  style;
	public string richColor = "black";
	public string namePlural = "things";

	private void Start()
	{
	}

	private void Update()
	{
		
	}
}
