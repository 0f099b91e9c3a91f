/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    public delegate void ProcessInformer();
}
