/// <summary>
/// Monster texture scale.
/// </summary>
public class MonsterTextureScale
{
	/// <summary>
	/// Indexed by the size's integer value minus one, so a size that casts to 1 reads entry 0.
	/// </summary>
	private static float[] scales1x1 = {0.9F, 1, 1.1F};
	private static float[] scales2x2 = {1.5F, 2, 2};
	private static float scale1x1Adjust=0.6F;
	/// <summary>
	/// Returns the reciprocal of the table entry, and for height 1 also multiplies by
	/// scale1x1Adjust; for example, size value 1 at height 1 gives 1/0.9*0.6 ≈ 0.667, and size
	/// value 2 at height 2 gives 1/2 = 0.5.
	/// </summary>
	public static float GetScaleForSizeAndHeight(MonsterSize size, int height)
	{
		int sizeNum = (int)size - 1;
		if (height == 1) {
			if(sizeNum >= 0 && sizeNum <= scales1x1.Length -1)
			{
				return (1F/(float)(scales1x1[sizeNum]))*scale1x1Adjust;
			}
		} else if (height == 2) {
			if(sizeNum >= 0 && sizeNum <= scales2x2.Length -1)
			{
				return 1F/(float)scales2x2[sizeNum];
			}
		}
		// Any other height, or a size outside its table, falls back to no scaling.
		return 1;
	}
	
	public static float GetScaleForMonsterArchetype(MonsterArchetype monsterArchetype)
	{
		if (monsterArchetype != null) {
			return GetScaleForSizeAndHeight (monsterArchetype.mMonsterSize, monsterArchetype.mHeight);
		} else {
			return 1;
		} 
	}
	
	public static float GetScaleForMonsterID(string monsterID)
	{
		// A null archetype from the singleton lookup also yields scale 1.
		var monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterID);
		if (monsterArchetype != null) {
			return GetScaleForSizeAndHeight (monsterArchetype.mMonsterSize, monsterArchetype.mHeight);
		} else {
			return 1;
		}
	}
}
