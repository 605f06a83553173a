/*
 * Packs a shake vector and a duration as extra data that can be attached to a message.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Messaging
{

    public class CamShakeMessageInfo : MessageExtraInfo
    {
        public Vector2 Shake;
        public float Duration;
        public CamShakeMessageInfo(Vector2 s, float d)
        {
            Shake = s;
            Duration = d;
        }
    }

}
