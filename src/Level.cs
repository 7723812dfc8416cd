/*
 * A grid of tile codes the size of the game matrix, describing one generation's home layout. Code
 * 1 marks passable ground, and codes 2 and 3 count as home. Rect stamps rooms through SetTileMax,
 * so a cell only ever rises to a higher code. CreateTiles and Matching read the grid back, and
 * ProcessDelta compares two generations cell by cell to sort cells into sell, keep, add or remove.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Level
{
	public int[,] tiles;
	public Material[] materials;
	public string title;

	/// <summary>
	/// Shift added to every SetTileMax coordinate, letting layouts be drawn at relative positions.
	/// </summary>
	private int _offX;
	private int _offZ;

	public Level()
	{
		var game = Singleton<Game>.Instance;
		tiles =  new int[game.matrixWidth, game.matrixHeight];
	}

	public void SetOffset(int offX, int offZ)
	{
		_offX = offX;
		_offZ = offZ;
	}

	public void SetTileMax(int x, int z, int value)
	{
		x += _offX;
		z += _offZ;
		// Writes that fall outside the grid after the offset are dropped silently.
		if (0 <= x && x < tiles.GetLength(0) && 0 <= z && z < tiles.GetLength(1))
			tiles[x,z] = Mathf.Max( value, tiles[x,z] );
	}

	public void Rect(int x, int z, int w, int h, int value = 2)
	{
		for (int j = z; j < z+h; j++)
		{
			for (int i = x; i < x+w; i++)
			{
				// Example: Rect(0,0,1,1) sets (0,0) to 2 and then tries to set its eight
				// neighbours to 1. Because Max is used, (0,0) stays 2 and cells already 2 or
				// higher keep their code.
				SetTileMax( i, j, value );
				// Passable margin
				for (int jj = -1; jj <= 1; jj++)
					for (int ii = -1; ii <= 1; ii++)
						SetTileMax( i+ii, j+jj, 1 ); // Passable
			}
		}
	}

	public void CreateTiles(int value, GameObject parent)
	{
		var game = Singleton<Game>.Instance;
		for (int z = 0; z < tiles.GetLength(1); z++)
			for (int x = 0; x < tiles.GetLength(0); x++)
				if (tiles[x,z] == value)
				{
					var qt = Object.Instantiate( game.baseTileQuad, parent.transform );
					qt.GetComponent<Renderer>().material = materials[value];
					// Tile index plus the matrix offset gives the world position; the quad keeps
					// its prefab height.
					qt.transform.position = new Vector3( x + game.matrixOffsetX, qt.transform.position.y, z + game.matrixOffsetZ );
				}
	}
	
	public IEnumerable<Vector3Int> Matching(int value)
	{
		for (int z = 0; z < tiles.GetLength(1); z++)
			for (int x = 0; x < tiles.GetLength(0); x++)
				if (tiles[x,z] == value)
					yield return new Vector3Int( x,0,z );
	}

	public static void ProcessDelta(Level older, Level newer,
		System.Action<int,int> sell,
		System.Action<int,int> keep,
		System.Action<int,int> add,
		System.Action<int,int> remove = null)
	{
		for (int z = 0; z < older.tiles.GetLength(1); z++)
			for (int x = 0; x < older.tiles.GetLength(0); x++)
			{
				// A cell counts as home when its code is 2 or 3. Both levels are assumed to have
				// the same size, since only older's bounds are used.
				var wasHome = 2 <= older.tiles[x,z] && older.tiles[x,z] <= 3;
				var newHome = 2 <=newer.  tiles[x,z] && newer.  tiles[x,z] <= 3;
				if (wasHome && newHome) {
					if (keep != null)
						keep(x, z);
				} else if (wasHome)	{
					if (sell != null)
						sell(x, z);
				} else if (newHome) {
					if (add != null)
						add(x, z);
				} else {
					if (remove != null)
						remove(x, z);
				}
			}
	}

	public void ResetGameCellsInside()
	{
		var game = Singleton<Game>.Instance;
		var matrix = game.matrix;
		for (int z = 0; z < tiles.GetLength(1); z++)
			for (int x = 0; x < tiles.GetLength(0); x++)
				matrix[x,z].inside = 2 <= tiles[x,z];
	}
}
