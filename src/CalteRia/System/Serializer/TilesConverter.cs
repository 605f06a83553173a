/*
 * Stores a List<Tile> as one string with a "TileID,Effect " pair for each tile, the effect written
 * as its integer SpriteEffects value, and rebuilds the list from that string. Reading is lenient:
 * each space-separated pair adds one tile, even when its parts cannot be parsed.
 */
using Newtonsoft.Json;
using CalteRia.Graphics.Playfield;
using System;
using System.Collections.Generic;
using NLog;

namespace CalteRia.Serializer
{
    // This should be applied to any List<Tile> in components or in playfield overrides.
    public class TilesConverter : JsonConverter, IStringConverter
    {
        private new static Logger log = LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<Tile>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var list = value as List<Tile>;
            string s = string.Empty;
            foreach(var tile in list)
            {
                // Each pair ends in a space, so two tiles give e.g. "5,0 7,1 ". The reader drops
                // the trailing empty piece through RemoveEmptyEntries.
                s += $"{tile.TileID},{(int)tile.Effect} ";
            }
            writer.WriteValue(s);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = (string)reader.Value;
            return FromString(value, objectType);
        }

        public object FromString(string value, Type objectType)
        {
            var tiles = new List<Tile>();

            foreach (var s in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var elements = s.Split(',');
                var t = new Tile();
                try
                {
                    int id = 0;
                    // An ID that cannot be parsed falls back to 0 instead of throwing.
                    int.TryParse(elements[0], out id);

                    Microsoft.Xna.Framework.Graphics.SpriteEffects fx;
                    // A piece without a comma throws on elements[1] before either field is set, so
                    // a default Tile is still added after the logged error.
                    Enum.TryParse(elements[1], false, out fx);

                    t.TileID = id;
                    t.Effect = fx;
                }
                catch (Exception)
                {
                    log.Error("Error parsing tile information from json");
                }
                tiles.Add(t);
            }
            return tiles;
        }
    }
}
