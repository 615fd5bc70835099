/*
 * Serializable integer range with both ends inclusive. current holds the last random pick; it is
 * hidden in the Inspector but still serialized.
 */
using System;
using UnityEngine;

[Serializable]
public class Range_Int {

	public int from;
	public int to;

	[HideInInspector]
	public int current;

	public Range_Int() {

	}
	
	public Range_Int( int _from_inclusive, int _to_inclusive ) {
		
		this.from = _from_inclusive;
		this.to = _to_inclusive;
		
	}
	
	public int Randomize() {
		
		// Random.Range with ints excludes its max, so adding 1 makes to reachable; for example,
		// 1..3 yields 1, 2 or 3.
		return this.current = UnityEngine.Random.Range( this.from, this.to + 1 );
		
	}
	
	/// <summary>
	/// Values outside the range snap to the nearer end, e.g. 7 in 1..3 gives 3.
	/// </summary>
	public int Clamp( int _i ) {
		
		return Mathf.Clamp( _i, this.from, this.to );
		
	}
	
	public bool IsBetween( int _i ) {
		
		return this.from <= _i && _i <= this.to;
		
	} // End of function IsBetween
}
