using static Base.Util;

namespace Base
{
    //
    // This class defines a setting that can be applied to any entity/component.
    //
    public class RoomSetting
    {
        public string  settingName;
        public string  settingValue;

        // Default constructor
        public RoomSetting()
        {
        }

        /// <summary>
        /// Copies both fields by reference from rs; rs must not be null.
        /// </summary>
        private void CopyFrom(RoomSetting rs)
        {
            this.settingName  = rs.settingName;
            this.settingValue = rs.settingValue;
        }
    }
}
