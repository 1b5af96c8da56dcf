/*
 * Sequence helpers: one keeps the items that cast to a reference type, and one finds an item's
 * position using default equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static class Extensions
{
	public static IEnumerable<T> CastWhere< T >( this IEnumerable< object > source ) where T : class
	{
		List< T > result = new List< T >();

		foreach ( object o in source )
		{
			T s = o as T;
			// Nulls and items of other types are dropped; the result is built eagerly into a list.
			if ( s != null )
				result.Add( s );
		}

		return result;
	}

	public static int IndexOf< T >( this IEnumerable< T > source, T value )
	{
		EqualityComparer< T > comparer = EqualityComparer< T >.Default;

		int index = 0;
		foreach ( T item in source )
		{
			if ( comparer.Equals( item, value ) )
				return index;
			index++;
		}

		// -1 when nothing matches, including for an empty source.
		return -1;
	}
}
