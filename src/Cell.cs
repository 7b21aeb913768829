using UnityEngine;

public class Cell
{
    public int id;              // cell unique id
    public int sides;           // how many sides in the tile shape
    /// <summary>
    /// These are indices of the cells that share each vertex.
    /// </summary>
    public int[] v;             // the three neighbouring cells share the same vertex             
    /// <summary>
    /// These are neighbour cell indices.
    /// </summary>
    public int[] n;             // neighbours

    public GameObject tile;     // actual tile object
    public GameObject highlight;   // second overlapping tile for effects
    public Vector3 center;

    public Vector3 direction;   // direction from center to outter edge. The direction to dock instead of using up normal

    /// <summary>
    /// A value of -1 marks neutral land. Otherwise the cell is the hideout of that player.
    /// </summary>
    public int playerID;        // who occupies this cell, -1 if it is a neutral land
    public bool walkable;       // can we walk through this tile?
    public bool empty;          // is no current structure on this tile?
    public bool water;          // is it an outter ocean cell?
}
