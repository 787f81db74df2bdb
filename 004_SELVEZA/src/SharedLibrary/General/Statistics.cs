#region Using

using System;

#endregion

namespace SELVEZA.SharedLibrary.General
{
	/// <summary>
	/// Common statistical methods.
	/// </summary>
	public class Statistics
	{
		#region Public Methods
		
		#region Minimum value
		
		/// <summary>
		/// Gets Minimum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Minimum value.</returns>
		public static double Min(Array array)
		{
			return (Statistics.Min(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets Minimum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Minimum value.</returns>
		public static double Min(Array array, int count)
		{
			return (Statistics.Min(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets Minimum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>Minimum value.</returns>
		public static double Min(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.Min(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets Minimum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Minimum value.</returns>
		public static double Min(Array array, IKeyAccessor keyAccessor, int count)
		{
			// This reads element 0 before checking count, so an empty array throws instead of
			// returning a value.
			double minValue = Convert.ToDouble(keyAccessor.GetKey(array.GetValue(0)));
			// Only the first count elements are looked at; a count larger than the array throws
			// from GetValue.
			for (int i = 1; i < count; i++)
			{
				if (minValue > Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i))))
				{
					minValue = Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i)));
				}
			}
			return (minValue);
		}

		#endregion

		#region Maximum value

		/// <summary>
		/// Gets Maximum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Maximum value.</returns>
		public static double Max(Array array)
		{
			return (Statistics.Max(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets Maximum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Maximum value.</returns>
		public static double Max(Array array, int count)
		{
			return (Statistics.Max(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets Maximum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>Maximum value.</returns>
		public static double Max(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.Max(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets Maximum value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Maximum value.</returns>
		public static double Max(Array array, IKeyAccessor keyAccessor, int count)
		{
			// As with Min, an empty array throws on element 0.
			double maxValue = Convert.ToDouble(keyAccessor.GetKey(array.GetValue(0)));
			for (int i = 1; i < count; i++)
			{
				if (maxValue < Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i))))
				{
					maxValue = Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i)));
				}
			}
			return (maxValue);
		}

		#endregion
		
		#region Mean value

		/// <summary>
		/// Gets Mean value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Mean value.</returns>
		public static double Mean(Array array)
		{
			return (Statistics.Mean(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets Mean value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Mean value.</returns>
		public static double Mean(Array array, int count)
		{
			return (Statistics.Mean(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets Mean value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>Mean value.</returns>
		public static double Mean(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.Mean(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets Mean value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Mean value.</returns>
		public static double Mean(Array array, IKeyAccessor keyAccessor, int count)
		{
			// An empty range gives a mean of 0, which avoids 0/0 producing NaN.
			if (count == 0)
			{
				return (count);
			}
			// Example: keys 2, 4 and 9 with count 3 give a sum of 15 and a mean of 5.
			return (Statistics.Sum(array, keyAccessor, count)/count);
		}

		#endregion

		#region Median value

		/// <summary>
		/// Gets Median value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Median value.</returns>
		public static double Median(Array array)
		{
			return (Statistics.Median(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets Median value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Median value.</returns>
		public static double Median(Array array, int count)
		{
			return (Statistics.Median(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets Median value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>Median value.</returns>
		public static double Median(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.Median(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets Median value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Median value.</returns>
		public static double Median(Array array, IKeyAccessor keyAccessor, int count)
		{
			// The first count elements are copied and sorted by key, so the middle is the median.
			object[] numbers = new object[count];
			Array.Copy(array, numbers, count);
			Array.Sort(numbers, (a, b) => Convert.ToDouble(keyAccessor.GetKey(a)).CompareTo(Convert.ToDouble(keyAccessor.GetKey(b))));
			// count/2 is integer division, so Round changes nothing. For count 5, middle is 2; for
			// count 4, middle is 2 and elements 1 and 2 are averaged.
			int middle = (int)Math.Round((double)(count/2));
			if (count % 2 == 0)
			{
				return ((Convert.ToDouble(keyAccessor.GetKey(numbers.GetValue(middle - 1))) +
					Convert.ToDouble(keyAccessor.GetKey(numbers.GetValue(middle))))/2);
			}
			else
			{
				return (Convert.ToDouble(keyAccessor.GetKey(numbers.GetValue(middle))));
			}
		}

		#endregion

		#region StdDev value

		/// <summary>
		/// Gets StdDev value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>StdDev value.</returns>
		public static double StdDev(Array array)
		{
			return (Statistics.StdDev(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets StdDev value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>StdDev value.</returns>
		public static double StdDev(Array array, int count)
		{
			return (Statistics.StdDev(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets StdDev value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>StdDev value.</returns>
		public static double StdDev(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.StdDev(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets StdDev value from the passed array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>StdDev value.</returns>
		public static double StdDev(Array array, IKeyAccessor keyAccessor, int count)
		{
			// This is the population deviation, dividing by count and not count-1. Example: keys 2
			// and 4 give a mean of 3 and sqrt((1+1)/2) = 1. A count of 0 gives 0/0, which is NaN.
			double mean = Statistics.Mean(array, keyAccessor, count);
			double sum = 0;
			for (int i = 0; i < count; i++)
			{
				sum += Math.Pow(Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i))) - mean, 2);
			}
			return (Math.Sqrt(sum/count));
		}

		#endregion

		#region Sum value

		/// <summary>
		/// Gets Sum value.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Sum value.</returns>
		public static double Sum(Array array)
		{
			return (Statistics.Sum(array, new DefaultKey()));
		}

		/// <summary>
		/// Gets Sum value.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Sum value.</returns>
		public static double Sum(Array array, int count)
		{
			return (Statistics.Sum(array, new DefaultKey(), count));
		}

		/// <summary>
		/// Gets Sum value.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <returns>Sum value.</returns>
		public static double Sum(Array array, IKeyAccessor keyAccessor)
		{
			return (Statistics.Sum(array, keyAccessor, array.Length));
		}

		/// <summary>
		/// Gets Sum value.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="keyAccessor">Key Accessor.</param>
		/// <param name="count">Number of Elements.</param>
		/// <returns>Sum value.</returns>
		public static double Sum(Array array, IKeyAccessor keyAccessor, int count)
		{
			double sum = 0;
			for (int i = 0; i < count; i++)
			{
				sum += Convert.ToDouble(keyAccessor.GetKey(array.GetValue(i)));
			}
			return (sum);
		}

		#endregion
		#endregion
	}
}
