/*
 * Serializable float interval with both ends inclusive. Randomize stores its pick in current,
 * which is not serialized and so reads 0 after loading.
 */
using System;
using UnityEngine;

[Serializable]
public class Range_Float {
	
	public float from;
	public float to;
	
	[NonSerialized]
	public float current;
	
	public Range_Float() { }
	
	public float Randomize() {
		
		return this.current = UnityEngine.Random.Range( this.from, this.to );
		
	}
	
	public float Clamp( float _i ) {
		
		// Assumes from is not above to; Mathf.Clamp returns from for values below it and to for
		// values above it.
		return Mathf.Clamp( _i, this.from, this.to );
		
	}
	
	public bool IsBetween( float _i ) {
		
		return this.from <= _i && _i <= this.to;
		
	}
}
