/*
 * Holds a whale stage's scene transforms: the camera dock and the spawn points for the whale, the
 * ship and the obstacles.
 */
using UnityEngine;

public class WhaleStage : MonoBehaviour
{
	public Transform cameraDock;

	// Gameplay element spawn points
	public Transform whaleSpawnPoint;
	public Transform shipSpawnPoint;
	public Transform[] obstacleSpawnPoints;
}
