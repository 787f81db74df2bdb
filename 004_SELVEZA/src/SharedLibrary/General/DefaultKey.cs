namespace SELVEZA.SharedLibrary.General
{
    /// <summary>
    /// For Arraylist to sort
    /// </summary>
    public class DefaultKey : IKeyAccessor
    {
        #region IKeyAccessor Members
        /// <summary>
        /// Identity key, so sorting compares the elements themselves.
        /// </summary>
        public object GetKey(object x)
        {
            return x;
        }
        #endregion
    }
}
