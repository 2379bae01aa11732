/*
 * Events of the W999 module: a profile was loaded into the hardware layer, and a device's selected
 * profile slot changed.
 */
using Prism.Events;

namespace W999Lib.Events
{
    public class ProfileLoaded : PubSubEvent
    {
    }

    public class ProfileIndexChangedArgs
    {
        public string HardwareId { get; set; }
        public byte ProfileIndex { get; set; }
    }

    public class ProfileIndexChanged : PubSubEvent<ProfileIndexChangedArgs>
    {
    }
}
