/*
 * States of a network session, from Disconnected and Disconnecting through creating, joining or
 * invite-joining a game to Playing.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.UI;
using CalteRia.Language;
using CalteRia.System.Input;
using CalteRia.System.Networking;

namespace CalteRia.System.Networking
{
	public enum NetworkSessionState
	{
		Disconnected,
		Disconnecting,
		CreatingGame,
		JoiningGame,
		JoiningInvite,
		Playing
	}
}
