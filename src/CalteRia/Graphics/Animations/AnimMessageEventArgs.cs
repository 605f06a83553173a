/*
 * Event arguments that carry one string message, set by the constructor and stored as given.
 */
using System;
using System.Xml.Serialization;

using CalteRia.Audio;
using CalteRia.Data;

namespace CalteRia.Graphics.Animations
{
    public class AnimMessageEventArgs : EventArgs
    {
        public AnimMessageEventArgs(string data)
        {
            Message = data;
        }

        public string Message;
    }
}
