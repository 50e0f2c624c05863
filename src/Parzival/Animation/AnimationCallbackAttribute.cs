/*
 * Empty attribute with no members or usage limits; it only marks.
 */
using System;

namespace Pellabex.Parzival.Animation
{
	public class AnimationCallbackAttribute : Attribute
	{
	}
}
