/*
 * Plain data for one cell: a height, grass, trap and stairs flags, and one GameObject reference.
 */
using UnityEngine;

public class Parcel {
	public int height;
	public bool grass;
	public GameObject heighestConcrete;
	public bool trap;
	public bool stairs;

	/// <summary>
	/// Leaves heighestConcrete at its default of null.
	/// </summary>
	public Parcel() {
		this.height = 0;
		this.grass = false;
		this.trap = false;
		this.stairs = false;
	}
}
