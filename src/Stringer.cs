using UnityEngine.UI;

// One catch on the stringer; a new, unsaved catch has id -1
public class Stringer
{
	public int id = -1;
	public string date, species, weight, location, conditions, lureBait, notes, fileName;
	public Image picture;
}
