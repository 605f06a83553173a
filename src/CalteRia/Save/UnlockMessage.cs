/*
 * Carries an unlock notification as message extra info: the player's network ID, an icon and two
 * text lines. One constructor resolves both lines from integer IDs through LocManager when it is
 * built, and the other takes the text as given.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Localisation;
using CalteRia.Messaging;

namespace CalteRia.Save
{
	public class UnlockMessage : MessageExtraInfo
	{
		public UnlockMessage(byte i_playerNetID, Texture2D i_icon, int i_line1, int i_line2)
		{
			this.PlayerNetID = i_playerNetID;
			this.Icon = i_icon;
			this.Line1 = LocManager.Singleton.GetString(i_line1);
			this.Line2 = LocManager.Singleton.GetString(i_line2);
		}

		public UnlockMessage(byte i_playerNetID, Texture2D i_icon, string i_line1, string i_line2)
		{
			this.PlayerNetID = i_playerNetID;
			this.Icon = i_icon;
			this.Line1 = i_line1;
			this.Line2 = i_line2;
		}

		public byte PlayerNetID;

		public Texture2D Icon;

		public string Line1;

		public string Line2;
	}
}
