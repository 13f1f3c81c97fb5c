/*
 * Serializable settings for one eased rotation: degrees, delay, duration and a loop flag.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

[Serializable]
public class RotationParams {
	public Ease EaseType = Ease.Linear;
	public float Degrees;
	public float StartDelay;
	public float Duration;
	public bool LoopFirstRotation;
}
