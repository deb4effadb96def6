/*
 * Calls a method chosen by name with positional arguments and returns the result as object.
 */
namespace VALRELIO.Runtime.Biz.Service
{
    public interface IGenericServiceInvoker
    {
        object Invoke(string methodName, object[] args);
    }
}
