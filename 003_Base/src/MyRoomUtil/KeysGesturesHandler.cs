namespace MyRoomUtil
{
    public enum KeyCode
    {
        /// <summary>
        /// Value for keys that none of the directions or ENTER cover.
        /// </summary>
        UNKNOWN,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ENTER
    };

    public interface IKeysGesturesHandler
    {
        void SetFocus();
        /// <summary>
        /// The return value tells whether the key was handled.
        /// </summary>
        bool OnKeyPressedEvent(KeyCode keyCode);
    }  
}
