#region Using

using System.Drawing;

#endregion

namespace SELVEZA.SharedLibrary.General.KeyAccessors
{
	/// <summary>
	/// X Point Key Accessor.
	/// </summary>
	public class PointXAccessor : IKeyAccessor
	{
		#region Public Methods

		/// <summary>
		/// Gets the passed Point's X value and return it.
		/// </summary>
		/// <param name="x">Point.</param>
		/// <returns>X value of the Point viz. Point.X.</returns>
		public object GetKey(object x)
		{
			// The argument must be a boxed Point; anything else throws InvalidCastException. The
			// returned key is a boxed int.
			return (((Point)(x)).X);
		}

		#endregion
	}

	/// <summary>
	/// Y Point Key Accessor.
	/// </summary>
	public class PointYAccessor : IKeyAccessor
	{
		#region Public Methods

		/// <summary>
		/// Gets the passed Point's Y value and return it.
		/// </summary>
		/// <param name="x">Point.</param>
		/// <returns>Y value of the Point viz. Point.Y.</returns>
		public object GetKey(object x)
		{
			// This is the same contract as PointXAccessor: the argument must be a boxed Point, and
			// the int key comes back boxed.
			return (((Point)(x)).Y);
		}

		#endregion

	}
}
