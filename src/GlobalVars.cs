/*
 * Shared static references and a speed multiplier used across scenes.
 */
using UnityEngine;

public static class GlobalVars {
	public static AvatarController AvatarController;
	public static ShakerManager ShakeManager;
	public static float MovingObjectsSpeed = 1f;
}
