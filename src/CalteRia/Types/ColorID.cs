using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Data;

namespace CalteRia.Types
{
    /// <summary>The name of one of the colours that EngineSettings.DefinedColors defines.</summary>
    [SyrirenSerializable]
    public class ColorID : CollectionIDString
    {
        public ColorID()
        {
        }

        public ColorID(string id) : base(id)
        {
        }

        /// <summary>The defined colour of that name; white when there is none.</summary>
        public Color GetColor()
        {
            List<TemplateColors> colors = EngineSettings.Singleton?.DefinedColors;
            if (!IsEmpty && colors != null)
            {
                foreach (TemplateColors color in colors)
                {
                    if (color.Name == ID)
                        return color.Color;
                }
            }
            return Color.White;
        }
    }

    /// <summary>A colour name that may be left empty, in which case ColorWhenEmpty is used.</summary>
    [SyrirenSerializable]
    public class OptionalColorID : ColorID
    {
        [Browsable(false)]
        public Color ColorWhenEmpty { get; set; } = Color.White;

        public new Color GetColor()
        {
            return IsEmpty ? ColorWhenEmpty : base.GetColor();
        }
    }

    /// <summary>A named colour of the project's palette.</summary>
    [SyrirenSerializable]
    public class TemplateColors
    {
        public string Name { get; set; } = "";
        public Color Color { get; set; } = Color.White;
    }
}
