/*
 * Records a treasure's object and the planet cell it sits on. CellID is -1 until it is set.
 */
using UnityEngine;

public class Treasure : MonoBehaviour
{
	public GameObject treasureObject;
	public int CellID = -1;
}
