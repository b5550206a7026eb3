/*
 * Delegate type for methods taking one object argument and returning object.
 */
namespace Crestron.Logos.SplusObjects
{
    public delegate object InputChangeHandler(object SigInfo);
}
