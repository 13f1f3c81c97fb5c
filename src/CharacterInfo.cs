///
/// Used in the character selection scene for UI elements that show character properties
/// 
///

using UnityEngine;
using DG.Tweening;



/// <summary>
/// Scene-side holder pairing a character's saved data with its animator.
/// </summary>
public class CharacterInfo : MonoBehaviour {


		/// <summary>
		/// CharacterPersistenceHelper swaps this reference for a merged copy when it loads.
		/// </summary>
		public CharacterInfoSerialisable CharacterInfoSerialisable;

		public RuntimeAnimatorController CharacterAvatarAnimation;



}
