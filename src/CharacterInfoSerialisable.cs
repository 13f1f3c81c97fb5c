/*
 * A serializable character record; the optional argument copies all four fields, and null keeps
 * the defaults.
 */
using System;


[Serializable]
public class CharacterInfoSerialisable {

	public string Name;
	public int Id;
	public bool IsUnlocked;
	public int PurchacePrice = 10;
	

	public CharacterInfoSerialisable(CharacterInfoSerialisable oldChar = null) {
		if (oldChar != null) {
			Name = oldChar.Name;
			Id = oldChar.Id;
			IsUnlocked = oldChar.IsUnlocked;
			PurchacePrice = oldChar.PurchacePrice;
		}
	}

}
