/*
 * Contract for objects that take posted ThreadMessage items and handle them.
 */
namespace Base
{
    public interface IMessageReceiver
    {
        void PostThreadMessage(ThreadMessage tmsg);
        void OnThreadMessage(ThreadMessage tmsg);
    }
}
