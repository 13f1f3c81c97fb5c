using UnityEngine;

/// <summary>
/// A level object the avatar puts back when it respawns (see AvatarController.AddRespawnableObject).
/// </summary>
public abstract class RespawnableObject : MonoBehaviour {

	public abstract void Respawn();
}
