/*
 * Scene references for the boss stage: docks, ground, gold piles and two paths.
 */
using UnityEngine;

public class PirateKingStage : MonoBehaviour
{
	public Transform cameraDock;
	public Transform projectileDock;
	public Collider ground;
	public Transform[] goldPiles;
	public Transform[] lowerPath;
	public Transform[] upperPath;
}
