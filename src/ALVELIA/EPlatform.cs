/*
 * Enumerates target platforms with explicit values: all 0, pc 1, android 2, ios 3.
 */
using UnityEngine;

namespace ALVELIA
{
	public enum EPlatform
	{
		all = 0,
		pc = 1,
		android = 2,
		ios = 3,
	}
};
