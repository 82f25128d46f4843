/*
 * Folds many platform key names into six logical key codes and declares the handler a view
 * implements to take focus and receive those codes, returning a bool per key press.
 */
namespace MyRoomUtil
{
    public enum KeyCode
    {
        UNKNOWN,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ENTER,
        Unknown = UNKNOWN,
        Up = UP,
        Key_Up = UP,
        /// <summary>
        /// Aliases share values, so ToString on a code may yield any of its names; shift-tab counts
        /// as up and tab as down.
        /// </summary>
        Keyboard_ShiftTab = UP,
        Down = DOWN,
        MOVE_DOWN = DOWN,
        ARROW_DOWN = DOWN,
        Keyboard_Tab = DOWN,
        Tab = DOWN,
        Left = LEFT,
        Key_Left = LEFT,
        LeftArrow = LEFT,
        POV0_Left = LEFT,
        LEFTRIGHT = LEFT,
        Right = RIGHT,
        Key_Right = RIGHT,
        RightArrow = RIGHT,
        MOVE_RIGHT = RIGHT,
        ARROW_RIGHT = RIGHT,
        POV0_Right = RIGHT,
        /// <summary>
        /// UPDOWN equals RIGHT and LEFTRIGHT equals LEFT, so switches on KeyCode treat them as
        /// horizontal moves.
        /// </summary>
        UPDOWN = RIGHT,
        Select = ENTER,
        Enter = ENTER,
        Key_Enter = ENTER,
        MOVE_SELECT = ENTER,
        OK = ENTER
    };

    public interface IKeysGesturesHandler
    {
        void SetFocus();
        bool OnKeyPressedEvent(KeyCode keyCode);
    }  
}
