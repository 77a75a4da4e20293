/*
 * Rounds a number down to a multiple of an integer step, so 17.8 with step 5 gives 15.
 */
using System;

namespace Renrozo.Helpers;

public class MathHelper
{
	public static double RoundDownToNearest(double numberToRound, int multiple)
	{
		int integerPart = (int)Math.Floor(numberToRound);
		int mod = integerPart % multiple;
		if (mod == 0)
			return integerPart;
		else
			return integerPart - mod;
	}
}
