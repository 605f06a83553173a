/*
 * Payload for a spawn-object custom message: what to spawn, the animation it starts in, how its
 * flip follows the spawner, the anchor that places it, and whether it stays linked, read
 * positionally from up to five pieces.
 */
using System;
using System.ComponentModel;
using CalteRia.Audio;
using CalteRia.Attributes;
using CalteRia.Helper;
using CalteRia.Utilities;

namespace CalteRia.Graphics.Animations
{
	[DisplayName("Spawn Object")]
	[Description("Spawns an object around this animation.")]
	public class SpawnAnimationMessageData : AnimationCustomMessageData
	{
		[Description("Path of the object to spawn.")]
		[AnimationCustomMessageFieldType("ActorPath")]
		public string Path { get; private set; } = "";

		[Description("Animation to use after spawned (leave blank to use default).")]
		public string AnimationName { get; private set; } = "";

		public enum FlipSettings
		{
			Parent,

			InvertParent,

			Flip,

			NoFlip
		}

		[Description("Flip setting to use.\n\nParent = same flip as the object that spawned it,\nInvertParent = opposite flip of the object that spawned it,\nFlip = always flipped (HorizontalFlipped=true),\nNoFlip = not flipped (HorizontalFlipped=false).")]
		public FlipSettings FlipSetting { get; private set; }

		[Description("Anchor to spawn by.")]
		[AnimationCustomMessageFieldType("Anchor")]
		public string AnchorName { get; private set; } = "";

		[Description("Link the spawned object to the parent object that spawned it?")]
		public bool IsLinked { get; private set; }

		public override void Parse(string[] pieces)
		{
			// Missing text pieces become empty strings, not null, unlike the anchor in the other
			// payloads.
			Path = pieces.Length > 0 ? pieces[0] : "";
			AnimationName = pieces.Length > 1 ? pieces[1] : "";
			// Absent or unknown flip names fall back to Parent, the enum's default.
			FlipSetting = pieces.Length > 2 && Enum.TryParse<FlipSettings>(pieces[2], out var flipSetting) ? flipSetting : FlipSettings.Parent;
			AnchorName = pieces.Length > 3 ? pieces[3] : "";
			// IsLinked is true only when the fifth piece parses as true; pieces ["path", "",
			// "Flip", "", "True"] give a flipped, linked spawn with empty animation and anchor
			// names.
			IsLinked = pieces.Length > 4 && bool.TryParse(pieces[4], out var isLinked) ? isLinked : false;
		}
	}
}
