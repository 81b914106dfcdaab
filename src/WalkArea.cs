/*
 * Builds integer area bitmasks: AllCharArea sets bit 0 and bits 4 through 19, and CurrentArea
 * returns bit 3 for flyers or bit 0 otherwise, ignoring its character flag.
 */
using UnityEngine;

public class WalkArea
{
	public static int AllCharArea()
	{
		int result = 1;
		result |= 1 << 4;
		result |= 1 << 5;
		result |= 1 << 6;
		result |= 1 << 7;
		result |= 1 << 8;
		result |= 1 << 9;
		result |= 1 << 10;
		result |= 1 << 11;
		result |= 1 << 12;
		result |= 1 << 13;
		result |= 1 << 14;
		result |= 1 << 15;
		result |= 1 << 16;
		result |= 1 << 17;
		result |= 1 << 18;
		result |= 1 << 19;
		return (result);
	}
	
	public static int CurrentArea(bool canFly, bool character = false)
	{
		if ( canFly )
			return 1 << 3;
		int result = 1;
		return result;
	}
}
