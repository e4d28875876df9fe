/*
 * Holds a player character's level, experience, selected skin index and list of unlocked skins.
 */
using System.Collections.Generic;

// 캐릭터 정보 (PD.dat)
public struct PCData
{
	/// <summary>
	/// Stored as SInt, like the other counters here, and read through GetValue.
	/// </summary>
	public SInt			_nLevel;
	public SInt			_nExp;
	public SInt			_selectedSkinIdx;
	public List<SInt>	_openSkinList;
}
