/*
 * Saves state into a Properties object and restores it from one.
 */
namespace Talsarix.Core
{
    public interface IMementoCapable
    {
        Properties CreateMemento();
        void SetMemento(Properties memento);
    }
}
