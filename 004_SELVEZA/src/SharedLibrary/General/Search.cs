#region Using

using System;

#endregion

namespace SELVEZA.SharedLibrary.General
{
	/// <summary>
	/// Class for Searching.
	/// </summary>
	public class Search
	{
		#region Public Methods

		/// <summary>
		/// Searches within an Array to return specificed object's index.
		/// </summary>
		/// <param name="array">Array to search within.</param>
		/// <param name="val">Object to Search in the Array.</param>
		/// <param name="keyAccessor">Key accessor for each element in the Array.</param>
		/// <returns>Index of the element if found else -1.</returns>
		public static int IndexOf(Array array, object val, IKeyAccessor keyAccessor)
		{
			// The accessor is applied to the value being searched for as well, so val must be the
			// same kind of element as the array holds.
			object key = keyAccessor.GetKey(val);
			for (int i = 0; i < array.Length; i++)
			{
				// Keys are compared with Equals, so boxed numbers match only when they are the
				// same type and value; an int does not equal a long. A null key from val throws.
				if (key.Equals(keyAccessor.GetKey(array.GetValue(i))))
				{
					return (i);
				}
			}
			// A value of -1 means no element's key matched, including when the array is empty.
			return (-1);
		}

		/// <summary>
		/// Searches within an Array to return specificed object's index using default accessor.
		/// </summary>
		/// <param name="array">Array to search within.</param>
		/// <param name="val">Object to Search in the Array.</param>
		/// <returns>Index of the element if found else -1.</returns>
		public static int IndexOf(Array array, object val)
		{
			return (Search.IndexOf(array, val, new DefaultKey()));
		}

		#endregion
	}
}
