/*
 * Delegate type matching methods that take one object and return an object.
 */
namespace Crestron.Logos.SplusObjects
{
    public delegate object FunctionMainHandler(object SigInfo);
}
