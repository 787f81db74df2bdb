/*
 * Declares a contract that maps an object to a key, with both sides typed as object.
 */
namespace SELVEZA.SharedLibrary.General
{
    public interface IKeyAccessor
    {
        object GetKey(object x);
    }
}
