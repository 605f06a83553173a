using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CalteRia.Graphics;

/// <summary>
///     Must be implemented by classes that want to handle custom button rendering.
/// </summary>
public interface ICustomButtonRenderer {
    //Tick
    void Tick(float deltaTime);

    //Methods
    bool HasCustomButton(GamePadButtonType buttonType, ButtonRender.BRButtons button);

    /// <summary>
    /// Should return the size that Render will draw for the same button and font, so layout matches
    /// the drawn output.
    /// </summary>
    Vector2 MeasureButton(GamePadButtonType buttonType, ButtonRender.BRButtons button, int fontID);

    /// <summary>
    /// Priority is passed through unchanged to decide draw order against other rendered items.
    /// </summary>
    void Render(GamePadButtonType buttonType,
        ButtonRender.BRButtons button,
        int fontID,
        Vector2 pos,
        Renderer.Alignment alignment,
        Color color,
        float priority);
}
